using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Platform;
using Avalonia.Threading;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Controls
{
    /// <summary>
    /// Hosts a native control and shows an overlay above it. A native window covers the Avalonia
    /// content around it, so the overlay is a popup (its own window) placed over the anchor.
    /// When the subclass makes no native control, or fails to, an empty native child is hosted.
    /// </summary>
    public abstract class NativeControlHostWithOverlay : NativeControlHost, IDisposable
    {
        private readonly Popup _overlay = new() { Placement = PlacementMode.Center };
        private IPlatformHandle? _nativeHandle;
        private bool _isOverlayShown = true;

        protected NativeControlHostWithOverlay()
        {
            LogicalChildren.Add(_overlay);
        }

        /// <summary>The hosted native control (null until made, or where none could be made).</summary>
        public object? NativeControl { get; protected set; }

        /// <summary>The overlay, shown until ShowOverlay(false).</summary>
        public Control? Content
        {
            get => _overlay.Child;
            set => _overlay.Child = value;
        }

        /// <summary>The control the overlay is centred over (this control when null).</summary>
        public Control? PositionAnchor
        {
            get => _overlay.PlacementTarget;
            set => _overlay.PlacementTarget = value;
        }

        public void ShowOverlay(bool show)
        {
            _isOverlayShown = show;
            _overlay.IsOpen = show && TopLevel.GetTopLevel(this) != null;
        }

        /// <summary>The popup opens only in a window, so a shown overlay opens once this control is in one.</summary>
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            Dispatcher.UIThread.Post(() => ShowOverlay(_isOverlayShown), DispatcherPriority.Loaded);
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            _overlay.IsOpen = false;
            base.OnDetachedFromVisualTree(e);
        }

        /// <summary>Makes the native control for the parent window; null when it cannot be hosted there.</summary>
        protected abstract IPlatformHandle? CreateNativeControl(IPlatformHandle parent);

        protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
        {
            try
            {
                _nativeHandle = CreateNativeControl(parent);
            }
            catch (Exception ex)
            {
                NLogger.Warn("The native control could not be created", ex, ApplicationLogCategories.View);
                _nativeHandle = null;
            }

            return _nativeHandle ?? base.CreateNativeControlCore(parent);
        }

        protected override void DestroyNativeControlCore(IPlatformHandle control)
        {
            if (control != _nativeHandle)
            {
                base.DestroyNativeControlCore(control);
                return;
            }

            _nativeHandle = null;
            DisposeNativeControl();
        }

        public virtual void Dispose()
        {
            ShowOverlay(false);
            DisposeNativeControl();
        }

        private void DisposeNativeControl()
        {
            (NativeControl as IDisposable)?.Dispose();
            NativeControl = null;
        }
    }
}
