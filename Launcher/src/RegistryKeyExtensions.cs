/*
 * Adds awaitable registry reads and writes that run the blocking RegistryKey call as a thread-pool
 * task, log any exception at debug level instead of rethrowing it, and do nothing when the key is
 * null.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

public static class RegistryKeyExtensions {
    public static async Task<object> GetValueAsync(this RegistryKey key,
                                                   string name) {
        // Stays null when the key is null, the name is absent, or the read throws.
        object value = null;
        try {
            await Task.Run(() => value = key?.GetValue(name));
        } catch (Exception) {
            NLogger.Debug(StringTable.Lookup(-2133427710), StringTable.Lookup(-2133427491), 23);
        }
        return value;
    }
    public static async Task SetValueAsync(this RegistryKey key,
                                           string name,
                                           object value) {
        try {
            await Task.Run(() => key?.SetValue(name, value));
        } catch (Exception) {
            NLogger.Debug(StringTable.Lookup(-2133427380), StringTable.Lookup(-2133427491), 40);
        }
    }
}
