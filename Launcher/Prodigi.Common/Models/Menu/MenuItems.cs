using System;

namespace Zaltaria.Prodigi.ProdigiCommon.Models.Menu
{
    /// <summary>
    /// An item of a menu: its key and its (localized) name.
    /// </summary>
    public abstract class BaseMenuItem
    {
        protected BaseMenuItem(string key, Func<ReadableString> getDisplayName)
        {
            Key = key;
            GetDisplayName = getDisplayName;
        }

        public string Key { get; }

        public Func<ReadableString> GetDisplayName { get; }
    }

    /// <summary>
    /// An integer setting with its range.
    /// </summary>
    public sealed class Setting
    {
        public Setting(string key, int currentValue, int minValue, int maxValue)
        {
            Key = key;
            CurrentValue = currentValue;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public string Key { get; }

        public int CurrentValue { get; set; }

        public int MinValue { get; }

        public int MaxValue { get; }
    }

    /// <summary>
    /// A menu item that picks an integer setting's value, one step at a time.
    /// </summary>
    public sealed class IntPickerSettingMenuItem : BaseMenuItem
    {
        public IntPickerSettingMenuItem(string key, Func<ReadableString> getDisplayName, Setting setting, int valueIncrement)
            : base(key, getDisplayName)
        {
            Setting = setting;
            ValueIncrement = valueIncrement;
        }

        public Setting Setting { get; }

        public int ValueIncrement { get; }
    }

    /// <summary>
    /// A menu item that runs the action registered under its key.
    /// </summary>
    public sealed class ActionMenuItem : BaseMenuItem
    {
        public ActionMenuItem(string key, Func<ReadableString> getDisplayName) : base(key, getDisplayName)
        {
        }
    }
}
