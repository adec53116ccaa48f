namespace Zaltaria.Resources
{
    /// <summary>Names under which the program keeps its own records (registry key parts, value names).</summary>
    public static partial class Secrets
    {
        public static string prodigi => "Prodigi";
        public static string trial => "Trial";
        public static string expiry_date => "ExpiryDate";
    }
}
