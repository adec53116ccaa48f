namespace Zaltaria.Resources
{
    /// <summary>
    /// Names of the sounds the sound player plays.
    /// </summary>
    public static partial class Sounds
    {
        public const string beep_change_value = "beep_change_value";
        public const string beep_min_max = "beep_min_max";
    }
}
