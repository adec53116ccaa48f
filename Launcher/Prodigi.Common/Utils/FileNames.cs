namespace Zaltaria.Prodigi.ProdigiCommon.Utils
{
    /// <summary>
    /// Names of the files the program keeps in its data folder, and the parts of its desktop
    /// shortcut.
    /// </summary>
    public static class FileNames
    {
        public const string LicenseAgreement = "LicenseAgreement.json";
        public const string ProdigiShortcut = "prodigi_shortcut.ico";

        /// <summary>A packaged application is started through the shell's applications folder.</summary>
        public const string AppIdArg = @"shell:AppsFolder\";
        public const string AppIdSuffix = "App";
        public const string ShortcutDescription = "Prodigi";
    }
}
