using System;
using System.IO;
using Newtonsoft.Json;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Helpers
{
    public static class JsonHelper
    {
        /// <summary>
        /// Reads the file as JSON of <typeparamref name="T"/>; a missing, unreadable or broken file
        /// gives default (the failure is logged).
        /// </summary>
        public static T? SafeDeserializeFile<T>(string path)
        {
            if (!File.Exists(path))
            {
                return default;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                NLogger.Warn($"Could not read {path}", ex, ApplicationLogCategories.Service);
                return default;
            }
        }
    }
}
