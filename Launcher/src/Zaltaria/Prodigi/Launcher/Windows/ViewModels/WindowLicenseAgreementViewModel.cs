/*
 * Windows license agreement screen that shows the bundled EULA in an embedded WebView2 and links
 * the page's focus and accept state to the surrounding view. Navigating here builds a web view
 * with a loading overlay and hooks its events. After the page loads, the overlay is hidden and
 * scripts are injected, and messages the page posts back become the view's callbacks. Leaving the
 * screen disposes the web view.
 */
using Zaltaria.Resources;
using Prism.Events;
using Prism.Regions;

using System;
using Avalonia.Controls;
using Zaltaria.Prodigi.Common.Windows.Utils.Controls;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Enum;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Controls;
using Zaltaria.Prodigi.Launcher.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;

namespace Zaltaria.Prodigi.Launcher.Windows.ViewModels;

public sealed class WindowLicenseAgreementViewModel : LicenseAgreementViewModel
{
	public WindowLicenseAgreementViewModel(
		IEventAggregator eventAggregator,
		ISoundPlayer soundPlayer,
		IRegionManager regionManager,
		IProdigiTtsServiceClient prodigiTtsServiceClient,
		ILocalApplicationData localApplicationData,
		IAppInitializationService appInitializationService)
		: base(
			eventAggregator,
			soundPlayer,
			regionManager,
			prodigiTtsServiceClient,
			localApplicationData,
			appInitializationService)
	{
	}

	public override void OnNavigatedTo(NavigationContext navigationContext)
	{
		// A new web view is created on every visit and disposed in OnNavigatedFrom, so these
		// handlers are attached to this instance only.
		EmbeddedWebView = new MicrosoftWebView(
			new Uri("https://html.local"),
			License.Prodigi_EULA)
		{
			Content = new Views.Overlay.LicenseAgreementOverlayView(),
			PositionAnchor = OverlayPositionAnchor?.Invoke()
		};
		EmbeddedWebView.OnNavigationCompleted += OnNavigationCompleted;
		EmbeddedWebView.OnWebMessageReceived += OnWebMessageReceived;

		DisplayNativeControl?.Invoke();
	}

	public override void OnNavigatedFrom(NavigationContext navigationContext)
	{
		base.OnNavigatedFrom(navigationContext);
		EmbeddedWebView?.Dispose();
	}

	private async void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs args)
	{
		// If the load fails, or the native control is not a WebView2, the overlay stays visible
		// and no script is injected.
		if (args.IsSuccess
			&& EmbeddedWebView?.NativeControl is
				WebView2 webView2)
		{
			EmbeddedWebView.ShowOverlay(false);
			// Each script is awaited before the next one starts, so event registration and the
			// checkbox focus adjustment finish before focus moves to accept.
			await webView2.CoreWebView2.ExecuteScriptAsync(ScriptSources.LicenseFuncRegisterEvents());
			await webView2.CoreWebView2.ExecuteScriptAsync(ScriptSources.LicenseFuncAdjustCheckBoxFocusability());
			await webView2.CoreWebView2.ExecuteScriptAsync(ScriptSources.LicenseFuncFocusAccept());
		}
	}

	private void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
	{
		// The page posts a JSON value for a WebMessage; a value with no case below does nothing.
		var message = JsonConvert.DeserializeObject<WebMessage>(args.WebMessageAsJson);
		switch (message)
		{
			case WebMessage.EnableAccept:
				EnableAcceptButton?.Invoke();
				break;
			case WebMessage.FocusNext:
				// Focus is removed from the web view before the neighbouring control is asked to
				// take it.
				EmbeddedWebView?.RemoveFocus();
				FocusNext?.Invoke();
				break;
			case WebMessage.FocusPrevious:
				EmbeddedWebView?.RemoveFocus();
				FocusPrevious?.Invoke();
				break;
			case WebMessage.FocusWebView:
				FocusWebView?.Invoke();
				break;
		}
	}
}
