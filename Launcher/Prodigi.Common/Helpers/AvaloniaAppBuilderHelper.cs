/*
 * Builds the Avalonia app builder that every application shares: platform detection, trace logging
 * and ReactiveUI.
 */
using Avalonia;
using Avalonia.ReactiveUI;

namespace Zaltaria.Prodigi.ProdigiCommon.Helpers
{
    public static class AvaloniaAppBuilderHelper
    {
        public static AppBuilder BuildAvaloniaApp<TApp>() where TApp : Application, new() =>
            AppBuilder.Configure<TApp>()
                .UsePlatformDetect()
                .LogToTrace()
                .UseReactiveUI();
    }
}
