using System;
using Avalonia.Controls;
using Zaltaria.Prodigi.Launcher.ViewModels;

namespace Zaltaria.Prodigi.Launcher.Views
{
    /// <summary>
    /// The licence agreement: the web view above, decline and accept below. It gives its view
    /// model the callbacks that place the web view and move the focus between page and buttons.
    /// </summary>
    public sealed partial class LicenseAgreementView : UserControl
    {
        public LicenseAgreementView()
        {
            InitializeComponent();
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            if (DataContext is not LicenseAgreementViewModel viewModel)
            {
                return;
            }

            viewModel.OverlayPositionAnchor = () => WebViewHost;
            viewModel.DisplayNativeControl = () => WebViewHost.Content = viewModel.EmbeddedWebView;
            viewModel.FocusNext = () => DeclineButton.Focus();
            viewModel.FocusPrevious = () => (AcceptButton.IsEffectivelyEnabled ? AcceptButton : DeclineButton).Focus();
            viewModel.FocusWebView = () => viewModel.EmbeddedWebView?.Focus();
        }
    }
}
