/*
 * Authentication texts; each getter turns a string into a new ReadableString whose spoken text is
 * the same as its displayed text.
 */
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Resources
{
    public static partial class Common
    {
        public static ReadableString authentication_validation => "Checking your licence.";
        public static ReadableString authentication_failure => "Sign-in failed.";
        public static ReadableString license_blocked_by_admin => "Your licence has been blocked by your administrator.";
        public static ReadableString license_validation_failure => "Your licence could not be validated.";
    }
}
