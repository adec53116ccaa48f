/*
 * Licence agreement page texts; each read makes a new ReadableString that speaks what it shows.
 */
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Resources
{
    public static partial class Common
    {
        public static ReadableString license_accept => "Accept";
        public static ReadableString license_decline => "Decline";
        public static ReadableString license_loading => "Loading the licence agreement…";
    }
}
