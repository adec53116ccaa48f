using System;
using System.Threading.Tasks;
using ReactiveUI;
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels.Menus
{
    /// <summary>
    /// A menu item as shown in a menu: its title, the left/right keys (or banner buttons) it
    /// answers, and what Enter does on it.
    /// </summary>
    public abstract class AbstractMenuItemViewModel : ReactiveObject
    {
        protected readonly Func<ReadableString> _getTitle;

        protected AbstractMenuItemViewModel(Func<ReadableString> getTitle)
        {
            _getTitle = getTitle;
        }

        public string Key { get; set; } = string.Empty;

        public virtual string Title => _getTitle().DisplayString;

        /// <summary>Left/right key or banner button on the selected item.</summary>
        public Task ApplyControlActionAsync(ControlAction controlAction) => UpdateValueAsync(controlAction);

        /// <summary>Enter on the selected item.</summary>
        public virtual Task ExecuteAsync() => Task.CompletedTask;

        protected virtual Task UpdateValueAsync(ControlAction controlAction) => Task.CompletedTask;
    }
}
