using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zaltaria.Prodigi.ProdigiCommon.Models
{
    /// <summary>
    /// The actions of a menu's action items, by item key.
    /// </summary>
    public sealed class ActionDictionary : Dictionary<string, Func<Task>>
    {
    }

    /// <summary>
    /// The actions of a menu's action items that take an argument (the item's key), by item key.
    /// </summary>
    public sealed class TypedActionDictionary<T> : Dictionary<string, Func<T, Task>>
    {
    }
}
