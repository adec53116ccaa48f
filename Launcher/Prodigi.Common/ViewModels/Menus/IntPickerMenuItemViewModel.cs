/*
 * Ties an integer setting to a menu item. UpdateValueAsync clamps each left/right step into the
 * setting's range, plays a beep and updates the banner at once. DebounceUpdateAndAnnounceAsync
 * then waits out a run of quick changes before storing the value through the setting service and
 * speaking it. Title reads the setting each time it is asked and also refreshes
 * CurrentValueString. The IntPickerSettingMenuItem must be set first: until then Title is empty
 * and every step is ignored.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using ReactiveUI;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Menu;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Zaltaria.Resources;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus
{
    /// <summary>
    /// A menu item that picks an integer setting: left/right change the value by the step within
    /// the setting's range; the banner shows the value; the stored setting and the spoken value
    /// follow the last of a quick run of changes.
    /// </summary>
    public class IntPickerMenuItemViewModel : AbstractMenuItemViewModel
    {
        /// <summary>How long the value must stay unchanged before it is stored and spoken.</summary>
        public static TimeSpan DebounceDelay { get; set; } = TimeSpan.FromMilliseconds(400);

        protected readonly IProdigiSettingServiceClient _prodigiSettingServiceClient;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly IProdigiTtsServiceClient _prodigiTtsServiceClient;
        protected readonly ISoundPlayer _soundPlayer;
        protected IntPickerSettingMenuItem? _intPickerSettingMenuItem;

        /// <summary>
        /// Token source of the pending wait; each new change cancels the one before, so only the
        /// last change of a run gets past the delay.
        /// </summary>
        private CancellationTokenSource? _debounce;
        private ReadableString _currentValueString = string.Empty;
        private int? _bannerValue;
        private bool _isEscKeyHandled;

        public IntPickerMenuItemViewModel(
            Func<ReadableString> getTitle,
            IProdigiSettingServiceClient prodigiSettingServiceClient,
            IEventAggregator eventAggregator,
            IProdigiTtsServiceClient prodigiTtsServiceClient,
            ISoundPlayer soundPlayer,
            IScheduler? mainThreadScheduler = default)
            : base(getTitle)
        {
            _prodigiSettingServiceClient = prodigiSettingServiceClient;
            _eventAggregator = eventAggregator;
            _prodigiTtsServiceClient = prodigiTtsServiceClient;
            _soundPlayer = soundPlayer;
        }

        public virtual IntPickerSettingMenuItem? IntPickerSettingMenuItem
        {
            get => _intPickerSettingMenuItem;
            set
            {
                // The banner and both property notices are refreshed after the assignment, so
                // views that read Title or CurrentValueString see the new setting.
                _intPickerSettingMenuItem = value;
                InitButtonBanner();
                this.RaisePropertyChanged(nameof(Title));
                this.RaisePropertyChanged(nameof(CurrentValueString));
            }
        }

        public override string Title
        {
            get
            {
                if (_intPickerSettingMenuItem is null)
                {
                    return string.Empty;
                }

                // Reading Title also rewrites CurrentValueString from the setting, so the title
                // and the spoken text start from the same value.
                CurrentValueString = _intPickerSettingMenuItem.Setting.CurrentValue.ToString();
                return $"{_intPickerSettingMenuItem.GetDisplayName().DisplayString} {CurrentValueString.DisplayString}";
            }
        }

        public ReadableString CurrentValueString
        {
            get => _currentValueString;
            set => this.RaiseAndSetIfChanged(ref _currentValueString, value);
        }

        /// <summary>The value the button banner shows while this item is selected; a change also refreshes the title.</summary>
        public int? BannerValue
        {
            get => _bannerValue;
            set
            {
                this.RaiseAndSetIfChanged(ref _bannerValue, value);
                this.RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>True when the item takes Esc for itself while selected.</summary>
        public bool IsEscKeyHandled
        {
            get => _isEscKeyHandled;
            set => this.RaiseAndSetIfChanged(ref _isEscKeyHandled, value);
        }

        /// <summary>Shows the setting's value in the banner.</summary>
        public void InitButtonBanner() => BannerValue = _intPickerSettingMenuItem?.Setting.CurrentValue;

        protected override async Task UpdateValueAsync(ControlAction controlAction)
        {
            if (_intPickerSettingMenuItem is null || controlAction == ControlAction.None)
            {
                return;
            }

            Setting setting = _intPickerSettingMenuItem.Setting;
            int previousValue = setting.CurrentValue;
            int step = controlAction == ControlAction.Increase ? _intPickerSettingMenuItem.ValueIncrement : -_intPickerSettingMenuItem.ValueIncrement;
            // Clamped step: with range 0 to 10, step 2 and value 9, Increase gives min(10, max(0,
            // 11)) = 10, and a further Increase gives 10 again.
            setting.CurrentValue = Math.Min(setting.MaxValue, Math.Max(setting.MinValue, setting.CurrentValue + step));

            // An unchanged value means the edge of the range was hit, so only the limit beep plays
            // and nothing is stored or spoken.
            if (previousValue == setting.CurrentValue)
            {
                await _soundPlayer.PlayDebounceAsync(Sounds.beep_min_max);
                return;
            }

            BannerValue = setting.CurrentValue;
            await _soundPlayer.PlayDebounceAsync(Sounds.beep_change_value);
            // The returned task completes only after the debounce wait, and a failing store or
            // speech is logged here instead of being passed to the caller.
            try
            {
                await DebounceUpdateAndAnnounceAsync();
            }
            catch (Exception exception)
            {
                NLogger.Warn($"Error occured updating and annoucing setting key:{setting.Key}", exception);
            }
        }

        /// <summary>
        /// Waits <see cref="DebounceDelay"/>; unless another change came meanwhile, stores the
        /// setting's value and speaks it.
        /// </summary>
        protected async Task DebounceUpdateAndAnnounceAsync()
        {
            if (_intPickerSettingMenuItem is null)
            {
                return;
            }

            _debounce?.Cancel();
            // With the 400 ms delay, presses at 0, 100 and 200 ms cancel the first two waits; the
            // third wait ends near 600 ms and stores the latest value.
            var debounce = _debounce = new CancellationTokenSource();
            try
            {
                await Task.Delay(DebounceDelay, debounce.Token);
            }
            catch (TaskCanceledException)
            {
                // A cancelled wait returns quietly, because the newer change owns the store and
                // the speech.
                return;
            }

            Setting setting = _intPickerSettingMenuItem.Setting;
            CurrentValueString = setting.CurrentValue.ToString();
            await _prodigiSettingServiceClient.SetSettingAsync(setting.Key, setting.CurrentValue.ToString());
            // Speech starts only after the store has completed, so a store that throws skips it.
            await _prodigiTtsServiceClient.SpeakAsync(CurrentValueString);
        }
    }
}
