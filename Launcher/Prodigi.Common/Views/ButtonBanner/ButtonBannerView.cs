/*
 * Builds the button banner in code: a minus button, the value and a plus button in a centred row
 * on a dark strip at the window's bottom. Everything is bound by name to a ButtonBannerViewModel
 * that must come in as the inherited DataContext, since none is set here.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;

namespace Zaltaria.Prodigi.ProdigiCommon.Views.ButtonBanner
{
    /// <summary>
    /// The banner at the bottom of the window: decrease button, value, increase button.
    /// </summary>
    public sealed class ButtonBannerView : UserControl
    {
        public ButtonBannerView()
        {
            var value = new TextBlock { FontSize = 40, Foreground = Brushes.White, MinWidth = 120, TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            // A null BannerValue leaves the text empty, but the visibility binding below hides the
            // whole banner then.
            value.Bind(TextBlock.TextProperty, new Binding(nameof(ButtonBannerViewModel.BannerValue)));
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 24, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(CreateButton("−", nameof(ButtonBannerViewModel.DecreaseCommand)));
            panel.Children.Add(value);
            panel.Children.Add(CreateButton("+", nameof(ButtonBannerViewModel.IncreaseCommand)));
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 30)),
                Padding = new Avalonia.Thickness(24),
                Child = panel
            };
            this.Bind(IsVisibleProperty, new Binding(nameof(ButtonBannerViewModel.IsBannerVisible)));
            // Like its buttons, the banner itself never takes focus.
            Focusable = false;
            VerticalAlignment = VerticalAlignment.Bottom;
        }

        private static Button CreateButton(string text, string command)
        {
            // The buttons take no keyboard focus: the keys stay with the menu.
            var button = new Button { Content = new TextBlock { Text = text, FontSize = 40, Foreground = Brushes.White, Background = Brushes.Transparent, Width = 96, TextAlignment = TextAlignment.Center }, Focusable = false };
            // The command is looked up by property name on the DataContext, so DecreaseCommand and
            // IncreaseCommand feed the view model's ControlActions stream.
            button.Bind(Button.CommandProperty, new Binding(command));
            return button;
        }
    }
}
