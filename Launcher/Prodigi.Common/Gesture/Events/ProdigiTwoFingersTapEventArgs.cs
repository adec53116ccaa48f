using Avalonia.Interactivity;

namespace Zaltaria.Prodigi.ProdigiCommon.Gesture.Events
{
    /// <summary>
    /// A tap with two fingers on the touch screen.
    /// </summary>
    public sealed class ProdigiTwoFingersTapEventArgs : RoutedEventArgs
    {
    }
}
