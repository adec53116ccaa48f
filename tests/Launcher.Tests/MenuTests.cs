/*
 * Builds the launcher's Windows settings menu over fakes and follows a key, a banner button or a
 * control action through the pickers to the settings controller, the sound player, the settings
 * store and speech. The fakes record every write, sound, stored setting and spoken text in order,
 * so tests can assert exact sequences. The constructor zeroes the static picker debounce delay
 * before building the mapper, so each change reaches the controller at once. FakeClients stands in
 * for three client interfaces at once and is passed for each of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Input;
using Prism.Events;
using Xunit;
using Zaltaria.GeneratedMenu;
using Zaltaria.GeneratedSettings;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.ViewModels;
using Zaltaria.Prodigi.Launcher.Windows;
using Zaltaria.Prodigi.Launcher.Windows.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Menu;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Zaltaria.Resources;

/// <summary>
/// The settings menu as the launcher builds it: the Windows mapper over the menu's items, the
/// pickers acting on the operating-system settings, the banner and the keys.
/// </summary>
public sealed class MenuTests
{
    /// <summary>
    /// Starts with both settings supported, brightness 0 and cursor size 3; tests set values before
    /// building items.
    /// </summary>
    private readonly FakeController _controller = new();
    private readonly FakeClients _clients = new();
    /// <summary>
    /// Every sound the fake player is asked to play, in order.
    /// </summary>
    private readonly List<string> _sounds = new();
    private readonly MenuMapperLauncherWindows _mapper;

    public MenuTests()
    {
        // A static value, so it is set before any picker is created.
        IntPickerMenuItemViewModel.DebounceDelay = TimeSpan.Zero;
        _mapper = new MenuMapperLauncherWindows(_controller, _clients, _clients, new EventAggregator(), null!, new FakeSoundPlayer(_sounds), _clients);
    }

    [Fact]
    public async Task MenuChangesBrightnessWithKeysAndBannerAndRunsActions()
    {
        _controller.Brightness = 50;
        var exports = new FakeReports();
        var banner = new ButtonBannerViewModel();
        var menu = new MenuSettingsViewModel(_mapper, banner, exports, exports, _clients);

        // Picker titles show the current value (brightness 50 from the controller, cursor size 3
        // from the fake's default), followed by the two report actions.
        Assert.Equal(new[] { "Screen brightness 50", "Cursor size 3", Common.menu_save_support_information.DisplayString, Common.menu_send_crash_logs.DisplayString },
            menu.Items.Select(item => item.Title));
        // Right raises brightness by one step, 50 to 60. The new value reaches the controller, the
        // banner, the settings store as a string and speech, with the change beep.
        await menu.HandleKey(Key.Right)!;
        Assert.Equal(60, _controller.Brightness);
        Assert.Equal(60, banner.BannerValue);
        Assert.Equal(Sounds.beep_change_value, _sounds.Last());
        Assert.Equal((Settings.prodigi_screen_brightness, "60"), _clients.Stored.Last());
        Assert.Equal("60", _clients.Spoken.Last());

        // The banner's decrease acts on the selected picker, taking 60 back to 50.
        banner.DecreaseCommand.Execute();
        Assert.Equal(50, _controller.Brightness);

        // Down selects the cursor picker, whose 3 the banner shows; the next item is an action,
        // which leaves the banner empty.
        await menu.HandleKey(Key.Down)!;
        Assert.Equal(3, banner.BannerValue);
        await menu.HandleKey(Key.Down)!;
        Assert.Null(banner.BannerValue);
        // Enter on the selected support-information action runs the export once.
        await menu.HandleKey(Key.Enter)!;
        Assert.Equal(1, exports.Saved);
    }

    [Fact]
    public async Task StepAtABoundPlaysMinMaxBeepKeepsTheValueAndStillWritesTheController()
    {
        // A step of 10 from 95 would pass 100 and is clamped to 100; the decrease below shows that
        // 1 is the cursor's lowest value.
        _controller.Brightness = 95;
        _controller.CursorSize = 1;
        // Items are mapped in the generated menu's order: brightness first, cursor size second.
        var items = SettingsMenu.CreateItems().Select(item => _mapper.ToViewModel(item)).ToList();
        var brightness = (IntPickerMenuItemWindowsViewModel)items[0]!;
        var cursorSize = (IntPickerMenuItemWindowsViewModel)items[1]!;

        // The first step clamps 95 to 100 and still counts as a change, with the change beep.
        await brightness.ApplyControlActionAsync(ControlAction.Increase);
        Assert.Equal(100, _controller.Brightness);
        Assert.Equal(Sounds.beep_change_value, _sounds.Last());
        await brightness.ApplyControlActionAsync(ControlAction.Increase);
        await cursorSize.ApplyControlActionAsync(ControlAction.Decrease);

        // At a bound the min/max beep plays, yet the controller is written again with the
        // unchanged value, hence 100 twice and 1 once.
        Assert.Equal(new[] { Sounds.beep_change_value, Sounds.beep_min_max, Sounds.beep_min_max }, _sounds);
        Assert.Equal(new[] { 100, 100 }, _controller.BrightnessWrites);
        Assert.Equal(new[] { 1 }, _controller.CursorSizeWrites);
        Assert.Equal(100, brightness.BannerValue);
        // Only the one changing step stored a setting; steps at a bound store nothing.
        Assert.Single(_clients.Stored);
    }

    [Fact]
    public void SettingTheSystemCannotChangeIsLeftOut()
    {
        // An unsupported setting maps to null instead of a picker, while the other one still maps.
        _controller.BrightnessSupported = false;
        var items = SettingsMenu.CreateItems().Select(item => _mapper.ToViewModel(item)).ToList();
        Assert.Null(items[0]);
        Assert.IsType<IntPickerMenuItemWindowsViewModel>(items[1]);

        _controller.BrightnessSupported = true;
        _controller.CursorSizeSupported = false;
        items = SettingsMenu.CreateItems().Select(item => _mapper.ToViewModel(item)).ToList();
        Assert.IsType<IntPickerMenuItemWindowsViewModel>(items[0]);
        Assert.Null(items[1]);
    }

    [Fact]
    public async Task OtherItemsGoThroughTheBaseMapper()
    {
        int runs = 0;
        // The action is found by the item's key in the dictionary handed to the mapper.
        var actions = new ActionDictionary { [MenuItemKeys.SETTING_screen_brightness] = () => { runs++; return Task.CompletedTask; } };
        // The brightness key on an item that is not a picker is not the brightness picker.
        var item = _mapper.ToViewModel(new ActionMenuItem(MenuItemKeys.SETTING_screen_brightness, () => "Run"), actions);

        // An action item falls through to the base mapping even with the brightness key, runs the
        // dictionary's action and never writes the controller.
        Assert.IsType<ActionMenuItemViewModel>(item);
        await item!.ExecuteAsync();
        Assert.Equal(1, runs);
        Assert.Empty(_controller.BrightnessWrites);
    }

    /// <summary>
    /// Each setter records the write and also updates the value the getters return, so later reads
    /// see it.
    /// </summary>
    private sealed class FakeController : IOperatingSystemSettingsController
    {
        public bool BrightnessSupported = true, CursorSizeSupported = true;
        public int Brightness, CursorSize = 3;
        public readonly List<int> BrightnessWrites = new(), CursorSizeWrites = new();
        public bool ChangingBrightnessSupported() => BrightnessSupported;
        public int GetScreenBrightness() => Brightness;
        public void SetScreenBrightness(int brightness) => BrightnessWrites.Add(Brightness = brightness);
        public bool IsChangingCursorSizeSupported() => CursorSizeSupported;
        public int GetCursorSize() => CursorSize;
        public void SetCursorSize(int cursorSize) => CursorSizeWrites.Add(CursorSize = cursorSize);
    }

    private sealed class FakeSoundPlayer : ISoundPlayer
    {
        private readonly List<string> _sounds;
        public FakeSoundPlayer(List<string> sounds) => _sounds = sounds;
        public Task PlayDebounceAsync(string sound)
        {
            _sounds.Add(sound);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Reading a setting always answers null and no feature is ever locked; stored settings and
    /// spoken text are recorded in order.
    /// </summary>
    private sealed class FakeClients : IProdigiSettingServiceClient, IProdigiTtsServiceClient, IProdigiFeatureLockServiceClient
    {
        public readonly List<(string, string)> Stored = new();
        public readonly List<string> Spoken = new();
        public Task<string?> GetSettingAsync(string key) => Task.FromResult<string?>(null);
        public Task SetSettingAsync(string key, string value)
        {
            Stored.Add((key, value));
            return Task.CompletedTask;
        }
        /// <summary>
        /// A readable string is recorded by its spoken form.
        /// </summary>
        public Task SpeakAsync(ReadableString text) => SpeakAsync(text.SpokenString);
        public Task SpeakAsync(string text)
        {
            Spoken.Add(text);
            return Task.CompletedTask;
        }
        public Task<bool> IsFeatureLockedAsync(string feature) => Task.FromResult(false);
    }

    /// <summary>
    /// Counts support-information exports; the other members answer fixed values.
    /// </summary>
    private sealed class FakeReports : ISettingsExportService, ICrashLogsService
    {
        public int Saved;
        public Task<bool> SaveSupportInformationsToDesktopAsync()
        {
            Saved++;
            return Task.FromResult(true);
        }
        public Task<string> GetSystemInfoAsync() => Task.FromResult(string.Empty);
        public Task<bool> CheckForCrashLogs() => Task.FromResult(false);
        public Task<bool> SendCrashLogsEmailAsync() => Task.FromResult(true);
        public Task<string> GetSystemReportAsync() => Task.FromResult(string.Empty);
        public Task ArchiveCrashLogsAsync() => Task.CompletedTask;
        public void CopyApplicationLogFile(string logFileName, string destinationPath) { }
    }
}
