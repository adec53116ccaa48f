/*
 * The text shown when the launcher starts without authorization, as a ReadableString made from a
 * string literal.
 */
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Resources
{
    public static partial class Common
    {
        public static ReadableString launcher_not_authorized => "Prodigi is not authorized on this computer. Please activate your licence.";
    }
}
