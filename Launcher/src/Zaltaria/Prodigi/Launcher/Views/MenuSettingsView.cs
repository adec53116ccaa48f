using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Zaltaria.Prodigi.Launcher.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;

namespace Zaltaria.Prodigi.Launcher.Views
{
    /// <summary>
    /// The settings menu: the list of items with the selected one highlighted. It takes the
    /// keyboard focus while shown and hands the keys to its view model.
    /// </summary>
    public sealed class MenuSettingsView : UserControl
    {
        private readonly ProdigiFocusDispatcher _focusDispatcher;

        public MenuSettingsView(ProdigiFocusDispatcher focusDispatcher)
        {
            _focusDispatcher = focusDispatcher;
            // Plain panels and text: the program loads no control theme, so templated controls
            // (a ListBox) would draw nothing.
            var list = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, MinWidth = 700 };
            DataContextChanged += (_, _) =>
            {
                list.Children.Clear();
                if (DataContext is not MenuSettingsViewModel viewModel)
                {
                    return;
                }

                foreach (AbstractMenuItemViewModel item in viewModel.Items)
                {
                    var text = new TextBlock { FontSize = 36, DataContext = item };
                    text.Bind(TextBlock.TextProperty, new Binding(nameof(AbstractMenuItemViewModel.Title)));
                    var row = new Border { Padding = new Thickness(16, 8), Child = text };
                    row.Bind(Border.BackgroundProperty, new Binding(nameof(MenuSettingsViewModel.SelectedItem))
                    {
                        Source = viewModel,
                        Converter = new FuncValueConverter<object?, IBrush>(selected => selected == item ? Brushes.LightSkyBlue : Brushes.Transparent)
                    });
                    list.Children.Add(row);
                }
            };
            Content = list;
            Focusable = true;
            // Tunnel: the keys reach the menu before any child could use them.
            AddHandler(KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            _focusDispatcher.SetActiveView(this);
        }

        private void OnKeyDown(object? sender, KeyEventArgs e)
        {
            if (DataContext is MenuSettingsViewModel viewModel && viewModel.HandleKey(e.Key) != null)
            {
                e.Handled = true;
            }
        }
    }
}
