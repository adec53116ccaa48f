/*
 * Holds the state behind the toast and loading overlays as two shared singletons: views bind to
 * Message/IsVisible and IsLoading, and callers change them through Show or the IsLoading setter.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels
{
    /// <summary>
    /// The toast overlay's state: one message at a time, hidden again after the given time.
    /// </summary>
    public sealed class GlobalToastOverlayViewModel : ReactiveObject, IDisposable
    {
        public static GlobalToastOverlayViewModel Instance { get; } = new();

        /// <summary>
        /// SerialDisposable disposes the previous timer whenever a new one is assigned, so only the
        /// latest Show can hide the toast: show A for 3 s, then B for 3 s one second later, and A's
        /// timer is dropped and B hides at 4 s.
        /// </summary>
        private readonly SerialDisposable _hideTimer = new();
        private string _message = string.Empty;
        private bool _isVisible;

        public string Message
        {
            get => _message;
            private set => this.RaiseAndSetIfChanged(ref _message, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            private set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        public void Show(string message, TimeSpan duration)
        {
            Message = message;
            IsVisible = true;
            // TimeSpan.MaxValue keeps the message until the next one.
            _hideTimer.Disposable = duration == TimeSpan.MaxValue
                ? Disposable.Empty
                : Observable.Timer(duration, RxApp.MainThreadScheduler).Subscribe(_ => IsVisible = false);
        }

        public void Dispose() => _hideTimer.Dispose();
    }

    /// <summary>
    /// The loading overlay's state.
    /// </summary>
    public sealed class GlobalLoadingOverlayViewModel : ReactiveObject, IDisposable
    {
        public static GlobalLoadingOverlayViewModel Instance { get; } = new();

        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        /// <summary>
        /// Disposing only clears IsLoading; the instance can be set loading again afterwards.
        /// </summary>
        public void Dispose() => IsLoading = false;
    }
}
