namespace Zaltaria.Prodigi.Launcher.Windows;
/// <summary>
/// Windows menu mapper that adds operating-system-backed brightness and cursor-size pickers to the
/// base launcher mapper.
/// </summary>
public sealed class MenuMapperLauncherWindows : Zaltaria.Prodigi.Launcher.Mappers.MenuMapperLauncher
{
  private readonly Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.IOperatingSystemSettingsController _operatingSystemSettingsController;
  public
  MenuMapperLauncherWindows(Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.IOperatingSystemSettingsController
  operatingSystemSettingsController, Zaltaria.Prodigi.ProdigiCommon.Service.Clients.IProdigiTtsServiceClient
  ttsServiceClient, Zaltaria.Prodigi.ProdigiCommon.Service.Clients.IProdigiSettingServiceClient
  settingServiceClient, Prism.Events.IEventAggregator
  eventAggregator, Prism.Regions.IRegionManager
  regionManager, Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.ISoundPlayer
  soundPlayer, Zaltaria.Prodigi.ProdigiCommon.Service.Clients.IProdigiFeatureLockServiceClient
  featureLockServiceClient)
  :
  base(ttsServiceClient,settingServiceClient,eventAggregator,regionManager,soundPlayer,featureLockServiceClient)
  {
    _operatingSystemSettingsController = operatingSystemSettingsController;
  }

  /// <summary>
  /// Returns null for an operating-system setting the system cannot change, so that menu item is
  /// left out.
  /// </summary>
  public override Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus.AbstractMenuItemViewModel? ToViewModel(Zaltaria.Prodigi.ProdigiCommon.Models.Menu.BaseMenuItem menuItem, Zaltaria.Prodigi.ProdigiCommon.Models.ActionDictionary? actionDictionary = null, Zaltaria.Prodigi.ProdigiCommon.Models.TypedActionDictionary<string>? typedActionDictionary = null, bool isSubItem = false)
  {
    switch (menuItem.Key)
    {
      // The pattern guard only matches when the item is an int picker. If the key matches but the
      // type does not, the item falls through to the base mapper.
      case Zaltaria.GeneratedMenu.MenuItemKeys.SETTING_screen_brightness when menuItem is Zaltaria.Prodigi.ProdigiCommon.Models.Menu.IntPickerSettingMenuItem brightnessItem:
      {
        // The Windows view model also takes the settings controller, so a value change can be
        // applied to the operating system as well as stored.
        return !_operatingSystemSettingsController.ChangingBrightnessSupported() ? null : new Zaltaria.Prodigi.Launcher.Windows.ViewModels.Menus.IntPickerMenuItemWindowsViewModel(menuItem.GetDisplayName, _settingServiceClient, _operatingSystemSettingsController, _eventAggregator, _ttsServiceClient, _soundPlayer){Key = Zaltaria.GeneratedMenu.MenuItemKeys.SETTING_screen_brightness, IntPickerSettingMenuItem = brightnessItem};
      }

      case Zaltaria.GeneratedMenu.MenuItemKeys.SETTING_cursor_size when menuItem is Zaltaria.Prodigi.ProdigiCommon.Models.Menu.IntPickerSettingMenuItem cursorSizeItem:
      {
        return !_operatingSystemSettingsController.IsChangingCursorSizeSupported() ? null : new Zaltaria.Prodigi.Launcher.Windows.ViewModels.Menus.IntPickerMenuItemWindowsViewModel(menuItem.GetDisplayName, _settingServiceClient, _operatingSystemSettingsController, _eventAggregator, _ttsServiceClient, _soundPlayer){Key = Zaltaria.GeneratedMenu.MenuItemKeys.SETTING_cursor_size, IntPickerSettingMenuItem = cursorSizeItem};
      }

      default:
      {
        return base.ToViewModel(menuItem, actionDictionary, typedActionDictionary, isSubItem);
      }
    }

  }

}
