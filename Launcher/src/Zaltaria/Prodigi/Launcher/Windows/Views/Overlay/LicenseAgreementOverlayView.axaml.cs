using Avalonia.Controls;

namespace Zaltaria.Prodigi.Launcher.Windows.Views.Overlay
{
    /// <summary>Shown over the licence page until it has loaded.</summary>
    public sealed partial class LicenseAgreementOverlayView : UserControl
    {
        public LicenseAgreementOverlayView()
        {
            InitializeComponent();
        }
    }
}
