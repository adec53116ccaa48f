/*
 * Windows integer picker menu item that links the screen brightness and cursor size settings to
 * the operating system. Assigning the menu item reloads those two values from the OS controller.
 * Each step in UpdateValueAsync is clamped and written back to the OS, then either announced
 * through the base class's debounced update or marked with a limit beep.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Zaltaria.GeneratedSettings;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Menu;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Resources;
using Prism.Events;
using ReactiveUI;
using Settings = Zaltaria.GeneratedSettings.Settings;

namespace Zaltaria.Prodigi.Launcher.Windows.ViewModels.Menus;

public sealed class IntPickerMenuItemWindowsViewModel : IntPickerMenuItemViewModel
{
	private readonly IScheduler _mainThreadScheduler;
	private readonly IOperatingSystemSettingsController _operatingSystemSettingsController;

	public IntPickerMenuItemWindowsViewModel(
		Func<ReadableString> getTitle,
		IProdigiSettingServiceClient prodigiSettingServiceClient,
		IOperatingSystemSettingsController operatingSystemSettingsController,
		IEventAggregator eventAggregator,
		IProdigiTtsServiceClient prodigiTtsServiceClient,
		ISoundPlayer soundPlayer,
		IScheduler? mainThreadScheduler = default)
		: base(getTitle,
			prodigiSettingServiceClient,
			eventAggregator,
			prodigiTtsServiceClient,
			soundPlayer,
			mainThreadScheduler)
	{
		// The base class receives the scheduler as passed, which may be null; only this field
		// falls back to the ReactiveUI main thread scheduler.
		_mainThreadScheduler = mainThreadScheduler ?? RxApp.MainThreadScheduler;
		_operatingSystemSettingsController = operatingSystemSettingsController;
	}

	public override IntPickerSettingMenuItem? IntPickerSettingMenuItem
	{
		get => _intPickerSettingMenuItem;
		set
		{
			_intPickerSettingMenuItem = value;

			// This runs before the OS reads below, so for the two OS-backed settings BannerValue
			// is overwritten afterwards.
			InitButtonBanner();

			// A null item makes both key checks false, so only the change notifications run. For
			// OS-backed keys the stored value is replaced by the live OS value, and Escape is
			// marked as handled.
			if (_intPickerSettingMenuItem?.Setting.Key == Settings.prodigi_screen_brightness)
			{
				_intPickerSettingMenuItem.Setting.CurrentValue =
					_operatingSystemSettingsController.GetScreenBrightness();
				BannerValue = _intPickerSettingMenuItem.Setting.CurrentValue;
				IsEscKeyHandled = true;
			}
			
			if (_intPickerSettingMenuItem?.Setting.Key == Settings.prodigi_cursor_size)
			{
				_intPickerSettingMenuItem.Setting.CurrentValue = 
					_operatingSystemSettingsController.GetCursorSize();
				BannerValue = _intPickerSettingMenuItem.Setting.CurrentValue;
				IsEscKeyHandled = true;
			}
			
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

			// Reading Title reassigns CurrentValueString, so the string matches the current value
			// whenever the title is built.
			CurrentValueString = _intPickerSettingMenuItem.Setting.CurrentValue.ToString();

			return string.Join(" ",
				_intPickerSettingMenuItem.GetDisplayName().DisplayString,
				CurrentValueString.DisplayString);
		}
	}

	protected override async Task UpdateValueAsync(ControlAction controlAction)
	{
		if (_intPickerSettingMenuItem is null || controlAction == ControlAction.None)
		{
			return;
		}

		var setting = _intPickerSettingMenuItem.Setting;
		var valueIncrement = _intPickerSettingMenuItem.ValueIncrement;
		var previousValue = _intPickerSettingMenuItem.Setting.CurrentValue;

		// Steps are clamped to the setting's range. With CurrentValue 95, ValueIncrement 10 and
		// MaxValue 100, Increase gives Math.Min(100, 105) = 100, and a second Increase leaves 100
		// and falls to the limit beep.
		if (controlAction == ControlAction.Decrease)
		{
			_intPickerSettingMenuItem.Setting.CurrentValue =
				Math.Max(setting.MinValue, setting.CurrentValue - valueIncrement);
		}
		else if (controlAction == ControlAction.Increase)
		{
			_intPickerSettingMenuItem.Setting.CurrentValue =
				Math.Min(setting.MaxValue, setting.CurrentValue + valueIncrement);
		}

		// For these keys the OS is written on every action except None, even when clamping left
		// the value unchanged.
		if (_intPickerSettingMenuItem.Setting.Key == Settings.prodigi_screen_brightness)
		{
			_operatingSystemSettingsController.SetScreenBrightness(setting.CurrentValue);
		}

		if (_intPickerSettingMenuItem.Setting.Key == Settings.prodigi_cursor_size)
		{
			_operatingSystemSettingsController.SetCursorSize(setting.CurrentValue);
		}

		var newValue = _intPickerSettingMenuItem.Setting.CurrentValue;

		// A changed value updates the banner, beeps and starts the debounced update and
		// announcement, whose exceptions are only logged. An unchanged value, at a limit or from
		// an action other than Decrease or Increase, plays the limit beep.
		if (previousValue != newValue)
		{
			BannerValue = setting.CurrentValue;
			await _soundPlayer.PlayDebounceAsync(Sounds.beep_change_value);
			NLogger.Trace(
				$"{controlAction} debounce announce current value {_intPickerSettingMenuItem.Setting.Key} step {valueIncrement}");
			
			try
			{
				await DebounceUpdateAndAnnounceAsync();
			}
			catch (Exception exception)
			{
				NLogger.Warn($"Error occured updating and annoucing setting key:{setting.Key}", exception);
			}
		}
		else
		{
			await _soundPlayer.PlayDebounceAsync(Sounds.beep_min_max);
		}
	}
}
