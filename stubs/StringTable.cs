// Stand-in for the obfuscator's string table: decodes nothing, Lookup gives the number's decimal text (invariant culture).
// Compiled into the launcher (<Compile Include>).
using System.Globalization;

internal static class StringTable
{
    public static string Lookup(int n) => n.ToString(CultureInfo.InvariantCulture);
}
