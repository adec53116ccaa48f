/*
 * Runs an optional asynchronous action when the item is executed; without one, Enter only logs a
 * warning naming the item's Key.
 */
using System;
using System.Threading.Tasks;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus
{
    /// <summary>
    /// A menu item that runs its action on Enter.
    /// </summary>
    public sealed class ActionMenuItemViewModel : AbstractMenuItemViewModel
    {
        private readonly Func<Task>? _action;

        public ActionMenuItemViewModel(Func<ReadableString> getTitle, Func<Task>? action) : base(getTitle)
        {
            _action = action;
        }

        public override async Task ExecuteAsync()
        {
            if (_action is null)
            {
                NLogger.Warn($"No action is registered for the menu item {Key}");
                return;
            }

            // The action's task is awaited, so its exceptions reach whoever called ExecuteAsync.
            await _action();
        }
    }
}
