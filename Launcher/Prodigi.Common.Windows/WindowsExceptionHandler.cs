using System;
using System.Diagnostics;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.Common.Windows
{
    /// <summary>
    /// ReactiveUI's handler of exceptions that escape a command or an observable: they are logged
    /// and the program goes on.
    /// </summary>
    public sealed class WindowsExceptionHandler : IObserver<Exception>
    {
        public void OnNext(Exception value)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            NLogger.Error("Unhandled reactive exception", value, ApplicationLogCategories.Service);
        }

        public void OnError(Exception error) => OnNext(error);

        public void OnCompleted()
        {
        }
    }
}
