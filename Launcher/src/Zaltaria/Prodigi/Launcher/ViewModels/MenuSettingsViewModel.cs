/*
 * Builds the launcher's settings menu from the generated settings items, keeping only those the
 * mapper turns into view models, and binds its two report actions to the export and crash-log
 * services. The selected item drives the banner: a picker's value is shown there, and the banner's
 * control actions are applied to the selection. Key handling moves the selection or adjusts or
 * runs the selected item, and tells the view whether it took the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Input;
using ReactiveUI;
using Zaltaria.GeneratedMenu;
using Zaltaria.Prodigi.Launcher.Mappers;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;

namespace Zaltaria.Prodigi.Launcher.ViewModels
{
    /// <summary>
    /// The launcher's settings menu: its items (mapped by the menu mapper), the selected one, and
    /// the keys: up/down select, left/right (and the banner's buttons) change the selected
    /// picker, Enter runs the selected action. The banner shows the selected picker's value.
    /// </summary>
    public sealed class MenuSettingsViewModel : ReactiveObject, IDisposable
    {
        private readonly IProdigiTtsServiceClient _prodigiTtsServiceClient;
        /// <summary>
        /// Holds both banner subscriptions so that Dispose ends them together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new();
        private AbstractMenuItemViewModel? _selectedItem;

        public MenuSettingsViewModel(MenuMapperLauncher menuMapper,
            ButtonBannerViewModel buttonBanner,
            ISettingsExportService settingsExportService,
            ICrashLogsService crashLogsService,
            IProdigiTtsServiceClient prodigiTtsServiceClient)
        {
            _prodigiTtsServiceClient = prodigiTtsServiceClient;
            // Only these two action keys get work here, and each wraps its service call in
            // ReportAsync so the user hears the outcome.
            var actions = new ActionDictionary
            {
                [MenuItemKeys.ACTION_save_support_information] = () => ReportAsync(settingsExportService.SaveSupportInformationsToDesktopAsync),
                [MenuItemKeys.ACTION_send_crash_logs] = () => ReportAsync(crashLogsService.SendCrashLogsEmailAsync)
            };
            // Items the mapper returns as null are dropped; the ! after ToList only silences the
            // nullable warning once that filter has run.
            Items = SettingsMenu.CreateItems()
                .Select(item => menuMapper.ToViewModel(item, actions))
                .Where(item => item != null)
                .ToList()!;

            // Each banner action goes to whichever item is selected at that moment,
            // fire-and-forget; with nothing selected the action is ignored.
            _subscriptions.Add(buttonBanner.ControlActions.Subscribe(action => _ = SelectedItem?.ApplyControlActionAsync(action)));
            // Switch follows only the latest selection: a newly selected picker's BannerValue
            // stream replaces the previous one, and any other item sets the banner value to null.
            _subscriptions.Add(this.WhenAnyValue(x => x.SelectedItem)
                .Select(item => item is IntPickerMenuItemViewModel picker ? picker.WhenAnyValue(p => p.BannerValue) : Observable.Return<int?>(null))
                .Switch()
                .Subscribe(value => buttonBanner.BannerValue = value));
            // Set after the subscriptions so the banner already shows the first item's value; an
            // empty menu leaves the selection null.
            SelectedItem = Items.FirstOrDefault();
        }

        public IReadOnlyList<AbstractMenuItemViewModel> Items { get; }

        public AbstractMenuItemViewModel? SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }

        /// <summary>The key's work, or null when the menu does not take the key.</summary>
        public Task? HandleKey(Key key)
        {
            switch (key)
            {
                case Key.Up:
                case Key.Down:
                    // Moves by one and clamps to the list ends. For example, with 3 items and
                    // index 1 selected, Up gives 0 and Down gives 2, and Down again stays at 2.
                    // With nothing selected, IndexOf gives -1, so Up gives max(0, -2) = 0 and Down
                    // gives 0: both select the first item.
                    int index = Items.Count == 0 ? -1 : Math.Max(0, Math.Min(Items.Count - 1, Items.ToList().IndexOf(SelectedItem!) + (key == Key.Up ? -1 : 1)));
                    SelectedItem = index < 0 ? null : Items[index];
                    return Task.CompletedTask;
                case Key.Left:
                    // With nothing selected, left and right return null, so the view leaves the
                    // key unhandled.
                    return SelectedItem?.ApplyControlActionAsync(ControlAction.Decrease);
                case Key.Right:
                    return SelectedItem?.ApplyControlActionAsync(ControlAction.Increase);
                case Key.Enter:
                    return SelectedItem?.ExecuteAsync();
                default:
                    // Null tells the view the menu did not take the key, so it is not marked
                    // handled.
                    return null;
            }
        }

        /// <summary>Runs the action and tells (toast and speech) whether it succeeded.</summary>
        private async Task ReportAsync(Func<Task<bool>> action)
        {
            bool succeeded;
            try
            {
                // An exception counts as a failure, so the user still gets a result message either
                // way.
                succeeded = await action();
            }
            catch (Exception exception)
            {
                NLogger.Error("The menu action failed", exception);
                succeeded = false;
            }

            ReadableString message = succeeded ? Zaltaria.Resources.Common.menu_action_done : Zaltaria.Resources.Common.menu_action_failed;
            GlobalToastOverlayViewModel.Instance.Show(message.DisplayString, TimeSpan.FromSeconds(3));
            // Each report is spoken as well as shown, and its toast lasts three seconds rather
            // than the main window's default.
            await _prodigiTtsServiceClient.SpeakAsync(message);
        }

        public void Dispose() => _subscriptions.Dispose();
    }
}
