/*
 * Builds the two full-window overlays in code. Each one sets its DataContext to the shared
 * Instance of its view model, so it reflects Show and IsLoading calls wherever it is placed in the
 * visual tree.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;

namespace Zaltaria.Prodigi.ProdigiCommon.Views
{
    /// <summary>
    /// A message shown over the whole window for a moment (the toast).
    /// </summary>
    public sealed class GlobalToastOverlayView : UserControl
    {
        public GlobalToastOverlayView()
        {
            var text = new TextBlock
            {
                FontSize = 32,
                Foreground = Brushes.White,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center
            };
            text.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding(nameof(GlobalToastOverlayViewModel.Message)));
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(220, 30, 30, 30)),
                CornerRadius = new Avalonia.CornerRadius(12),
                Padding = new Avalonia.Thickness(40, 24),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Avalonia.Thickness(0, 0, 0, 80),
                Child = text
            };
            // Visibility follows IsVisible, which the view model's timer clears, so this view
            // hides without any code of its own.
            this.Bind(IsVisibleProperty, new Avalonia.Data.Binding(nameof(GlobalToastOverlayViewModel.IsVisible)));
            // Pointer input passes through the toast to the controls beneath, so a message never
            // blocks taps or clicks.
            IsHitTestVisible = false;
            DataContext = GlobalToastOverlayViewModel.Instance;
        }
    }

    /// <summary>
    /// A full-window overlay shown while something is loading.
    /// </summary>
    public sealed class GlobalLoadingOverlayView : UserControl
    {
        public GlobalLoadingOverlayView()
        {
            // Unlike the toast, this overlay stays hit-testable and its tinted background fills
            // the window, so pointer input lands on it and not on the controls beneath while it is
            // shown.
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(160, 0, 0, 0)),
                Child = new ProgressBar { IsIndeterminate = true, Width = 300, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
            };
            this.Bind(IsVisibleProperty, new Avalonia.Data.Binding(nameof(GlobalLoadingOverlayViewModel.IsLoading)));
            DataContext = GlobalLoadingOverlayViewModel.Instance;
        }
    }
}
