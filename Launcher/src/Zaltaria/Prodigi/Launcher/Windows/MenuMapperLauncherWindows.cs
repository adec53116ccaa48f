/*
 * Maps menu items to view models for the Windows launcher. It handles the screen-brightness and
 * cursor-size pickers itself and passes every other item to the base mapper. Each of those two
 * pickers gets a Windows view model wired to the operating-system settings controller, or null
 * when the controller reports that the setting cannot be changed on this machine.
 */
using Prism.Events;
using Prism.Regions;
using Zaltaria.GeneratedMenu;
using Zaltaria.Prodigi.Launcher.Mappers;
using Zaltaria.Prodigi.Launcher.Windows.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Menu;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.Launcher.Windows;
public sealed class MenuMapperLauncherWindows : MenuMapperLauncher
{
  /// <summary>
  /// This controller is only used for the two picker cases: to check support and to give the picker
  /// view models access to the operating-system setting.
  /// </summary>
  private readonly IOperatingSystemSettingsController _operatingSystemSettingsController;
  public
  MenuMapperLauncherWindows(IOperatingSystemSettingsController
  operatingSystemSettingsController, IProdigiTtsServiceClient
  ttsServiceClient, IProdigiSettingServiceClient
  settingServiceClient, IEventAggregator
  eventAggregator, IRegionManager
  regionManager, ISoundPlayer
  soundPlayer, IProdigiFeatureLockServiceClient
  featureLockServiceClient)
  :
  base(ttsServiceClient,settingServiceClient,eventAggregator,regionManager,soundPlayer,featureLockServiceClient)
  {
    _operatingSystemSettingsController = operatingSystemSettingsController;
  }

  /// <summary>
  /// A case matches only when the key fits and the item is also an IntPickerSettingMenuItem. An
  /// item with one of these keys but another type drops to the default branch. Example: a
  /// brightness item on a machine where ChangingBrightnessSupported returns false yields null
  /// instead of a view model.
  /// </summary>
  public override AbstractMenuItemViewModel? ToViewModel(BaseMenuItem menuItem, ActionDictionary? actionDictionary = null, TypedActionDictionary<string>? typedActionDictionary = null, bool isSubItem = false)
  {
    switch (menuItem.Key)
    {
      case MenuItemKeys.SETTING_screen_brightness when menuItem is IntPickerSettingMenuItem brightnessItem:
      {
        // The Key is set explicitly, and the matched item is attached as IntPickerSettingMenuItem,
        // so the view model holds the typed setting item as well as the display name.
        return !_operatingSystemSettingsController.ChangingBrightnessSupported() ? null : new IntPickerMenuItemWindowsViewModel(menuItem.GetDisplayName, _settingServiceClient, _operatingSystemSettingsController, _eventAggregator, _ttsServiceClient, _soundPlayer){Key = MenuItemKeys.SETTING_screen_brightness, IntPickerSettingMenuItem = brightnessItem};
      }

      case MenuItemKeys.SETTING_cursor_size when menuItem is IntPickerSettingMenuItem cursorSizeItem:
      {
        return !_operatingSystemSettingsController.IsChangingCursorSizeSupported() ? null : new IntPickerMenuItemWindowsViewModel(menuItem.GetDisplayName, _settingServiceClient, _operatingSystemSettingsController, _eventAggregator, _ttsServiceClient, _soundPlayer){Key = MenuItemKeys.SETTING_cursor_size, IntPickerSettingMenuItem = cursorSizeItem};
      }

      default:
      {
        // actionDictionary, typedActionDictionary and isSubItem are passed on only on this path;
        // the two picker cases do not use them.
        return base.ToViewModel(menuItem, actionDictionary, typedActionDictionary, isSubItem);
      }
    }

  }

}
