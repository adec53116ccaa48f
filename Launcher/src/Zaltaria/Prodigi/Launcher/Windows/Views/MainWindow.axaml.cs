/*
 * Sets up a full-screen launcher window with no system chrome and connects it to its view model.
 * When the data context changes, the view model is initialised and given this window as its event
 * listener. Key presses and two-finger taps are checked against view-model flags before the base
 * handlers run.
 */
using System;
using Zaltaria.Prodigi.Common.Windows.Window;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform;
using Avalonia.Threading;
using Zaltaria.Prodigi.Launcher.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Gesture.Events;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Images.Icons;

namespace Zaltaria.Prodigi.Launcher.Windows.Views
{
	public sealed partial class MainWindow : WindowsBaseMainWindow, IFocusableViewEventListener
	{
		public MainWindow()
		{
			InitializeComponent();
			Title = "AppName";
			WindowState           = WindowState.FullScreen;
			ExtendClientAreaToDecorationsHint = true;
			ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.NoChrome;
		}

		/// <summary>
		/// Hides the base property and yields null for any other context type, which every null
		/// guard below relies on.
		/// </summary>
		public new LauncherBaseMainWindowViewModel DataContext => base.DataContext as LauncherBaseMainWindowViewModel;

		public ProdigiFocusDispatcher FocusDispatcher => _focusDispatcher;

		protected override void OnDataContextChanged(EventArgs e)
		{
			// When the context is cleared, the base handler is also skipped.
			if ( DataContext == null ) return;

			DataContext.Init();
			DataContext.EventListener = this;

			base.OnDataContextChanged( e );
		}

		protected override void OnActivated(object sender, EventArgs e)
		{
			base.OnActivated( sender, e );
			_focusDispatcher.RefocusActiveView( false );
		}


		protected override void OnKeyDown(object sender, KeyEventArgs e)
		{
			if ( DataContext == null ) return;

			// The flag is copied before base handling on every key press, so the base sees its
			// current value.
			_allowHotKeyExecution = DataContext.AllowHotKeyExecution;
			base.OnKeyDown( sender, e );
		}

		public override void Show()
		{
			// With no view model, the window is never shown.
			if ( DataContext == null ) return;

			// The logo is set later through the UI-thread queue, not before base.Show runs.
			Dispatcher.UIThread.Post( () => { DataContext.Logo = Icons.logo_prodigi; }, DispatcherPriority.Render );

			base.Show();
		}

		protected override void OnTwoFingersTapEvent(object sender, ProdigiTwoFingersTapEventArgs e)
		{
			if ( DataContext == null || DataContext.PreventHotKeyExecution )
			{
				// Marking the tap handled keeps the base gesture handling from running.
				e.Handled = true;
				return;
			}

			base.OnTwoFingersTapEvent( sender, e );
		}

		public void DisposeLoadingOverlay()
		{
			( LoadingOverlay.DataContext as IDisposable )?.Dispose();
		}
	}
}
