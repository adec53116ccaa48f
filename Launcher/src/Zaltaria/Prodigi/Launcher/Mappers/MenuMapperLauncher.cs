/*
 * Turns menu model items into the view models the menu shows. ToViewModel switches on the item's
 * runtime type and passes the injected clients to the view models that need them. Item types the
 * switch does not handle give null. The six services are protected, so a subclass that overrides
 * ToViewModel can use them for further item types.
 */
using Prism.Events;
using Prism.Regions;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Menu;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.Launcher.Mappers
{
    /// <summary>
    /// Maps the launcher's menu items to the view models the menu shows.
    /// </summary>
    public class MenuMapperLauncher
    {
        protected readonly IProdigiTtsServiceClient _ttsServiceClient;
        protected readonly IProdigiSettingServiceClient _settingServiceClient;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly IRegionManager _regionManager;
        protected readonly ISoundPlayer _soundPlayer;
        protected readonly IProdigiFeatureLockServiceClient _featureLockServiceClient;

        public MenuMapperLauncher(IProdigiTtsServiceClient ttsServiceClient,
            IProdigiSettingServiceClient settingServiceClient,
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            ISoundPlayer soundPlayer,
            IProdigiFeatureLockServiceClient featureLockServiceClient)
        {
            _ttsServiceClient = ttsServiceClient;
            _settingServiceClient = settingServiceClient;
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _soundPlayer = soundPlayer;
            _featureLockServiceClient = featureLockServiceClient;
        }

        /// <summary>
        /// An int picker becomes a picker of the stored setting; an action item runs the action
        /// registered under its key (else the typed one, given the key); other items are left out (null).
        /// </summary>
        public virtual AbstractMenuItemViewModel? ToViewModel(BaseMenuItem menuItem, ActionDictionary? actionDictionary = null, TypedActionDictionary<string>? typedActionDictionary = null, bool isSubItem = false)
        {
            switch (menuItem)
            {
                case IntPickerSettingMenuItem intPickerItem:
                    return new IntPickerMenuItemViewModel(menuItem.GetDisplayName, _settingServiceClient, _eventAggregator, _ttsServiceClient, _soundPlayer)
                        { Key = menuItem.Key, IntPickerSettingMenuItem = intPickerItem };
                case ActionMenuItem:
                    // The plain dictionary takes precedence: when it holds the key, the typed
                    // dictionary is never consulted.
                    if (actionDictionary != null && actionDictionary.TryGetValue(menuItem.Key, out var action))
                    {
                        return new ActionMenuItemViewModel(menuItem.GetDisplayName, action) { Key = menuItem.Key };
                    }

                    // When neither dictionary holds the key, typedAction is null and the item is
                    // still built, with a null action, instead of being left out.
                    var typedAction = typedActionDictionary != null && typedActionDictionary.TryGetValue(menuItem.Key, out var found) ? found : null;
                    // The key is passed into the typed action. For example, key "About" found only
                    // in the typed dictionary gives an action that calls that entry with "About".
                    return new ActionMenuItemViewModel(menuItem.GetDisplayName, typedAction is null ? null : () => typedAction(menuItem.Key)) { Key = menuItem.Key };
                default:
                    // Any other item type gives null, and so does a null item, since a type
                    // pattern never matches null.
                    return null;
            }
        }
    }
}
