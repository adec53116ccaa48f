/*
 * Keeps a small JSON record of whether the licence was accepted, for which licence version, and
 * whether a desktop shortcut was made, and creates or removes that shortcut. Every read goes
 * through JsonHelper.SafeDeserializeFile on the same file path. Every write first reloads the
 * record (or starts a new one), changes only its own fields and rewrites the whole file. This way
 * an acceptance save and a shortcut save keep each other's values. CreateShortcut finds the
 * installed package from its folder name, writes the icon file, and only records the shortcut once
 * it has been saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Helpers;
using Zaltaria.Prodigi.ProdigiCommon.Images.Icons;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

using Newtonsoft.Json;

using Windows.ApplicationModel;
using Windows.Management.Deployment;

public sealed class LicenseShortcutService : IAppInitializationService
{
    private readonly ILocalApplicationData _localApplicationData;
    /// <summary>
    /// Licence version that a stored acceptance must match exactly; it is also written on
    /// acceptance.
    /// </summary>
    private readonly Version _currentVersion;
    private readonly string _filePath;

    public LicenseShortcutService(ILocalApplicationData localApplicationData)
    {
        _localApplicationData = localApplicationData;
        _currentVersion = new Version(1, 0);
        _filePath = Path.Combine(_localApplicationData.GetFolderPath(FolderType.Prodigi),
            FileNames.LicenseAgreement);
    }

    public bool IsLicenseAccepted()
    {
        var licenseAgreement = JsonHelper.SafeDeserializeFile<LicenseAgreement>(_filePath);
        // True only when the flag is set and the stored version equals 1.0. A record saved as
        // declined carries 0.0, so it fails. A missing version gives false, because
        // Version.CompareTo ranks any instance above null.
        var loadedVersionAndAccepted = licenseAgreement?.IsLicenseAccepted == true && CurrentVersion(licenseAgreement?.EulaVersion!);

        return loadedVersionAndAccepted;
    }

    public bool IsShortcutCreated()
    {
        var licenseAgreement = JsonHelper.SafeDeserializeFile<LicenseAgreement>(_filePath);
        return licenseAgreement?.IsShortcutCreated == true;
    }

    public void SaveLicenseAgreementValue(bool isAccepted)
    {
        // Starting from the existing record keeps IsShortcutCreated when the licence answer
        // changes.
        var licenseAgreement = JsonHelper.SafeDeserializeFile<LicenseAgreement>(_filePath) ?? new LicenseAgreement();
        licenseAgreement.IsLicenseAccepted = isAccepted;
        licenseAgreement.EulaVersion = isAccepted ? _currentVersion : new Version(0, 0);

        File.WriteAllText(_filePath, JsonConvert.SerializeObject(licenseAgreement, Formatting.Indented));
    }

    public void CreateShortcut()
    {
        string iconPath = Path.Combine(_localApplicationData.GetFolderPath(FolderType.Prodigi), FileNames.ProdigiShortcut);
        string packageFamilyName = null;
        Package package = null;
        // The package lookup runs before the icon is written. If only the icon save throws, the
        // package is already known and the shortcut is still made, pointing at an icon file that
        // may be incomplete.
        try
        {
            var localPackagesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\..\Local\Packages";
            var packageFolder = Directory.GetDirectories(localPackagesFolder, "ZaltariaSA.AppHw.Prodigi_*", SearchOption.TopDirectoryOnly).CheckAndReturnFirstOrDefault();
            packageFamilyName = Path.GetFileName(packageFolder);
            package = new PackageManager().FindPackagesForUser(string.Empty, packageFamilyName).FirstOrDefault();
            using var stream = new FileStream(iconPath, FileMode.Create);
            Icons.prodigi_shortcut.Save(stream);
        }
        catch (Exception ex)
        {
            NLogger.Warn(msg: "Could not extract icon from AppData", ex: ex, category: ApplicationLogCategories.Service);
        }

        // Any failure in the lookup leaves these null, so no shortcut is created and the stored
        // flag stays unchanged.
        if (package == null || packageFamilyName == null)
        {
            return;
        }

        String shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Prodigi.lnk");

        Guid clsID = new Guid("AAE8A956-C78E-4486-860F-7ADA6DDCC0E5");
        Type shellType = Type.GetTypeFromCLSID(clsID);
        IWshShell shell = (IWshShell)Activator.CreateInstance(shellType);
        IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);

        // Target is AppIdArg, then the package family name, then "!", then AppIdSuffix.
        shortcut.TargetPath = $"{FileNames.AppIdArg}{packageFamilyName}!{FileNames.AppIdSuffix}";
        shortcut.Description = FileNames.ShortcutDescription;
        shortcut.IconLocation = iconPath;

        shortcut.Save();

        Marshal.ReleaseComObject(shortcut);

        // Recorded only after Save succeeds; an exception above leaves the flag false.
        SetShortcutCreated();
    }

    public void DeleteShortcut()
    {
        var shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Prodigi.lnk");
        // Removes only the desktop file; the stored IsShortcutCreated flag is left as it is.
        IOHelper.DeleteFileIfExist(shortcutPath);
    }

    private bool CurrentVersion(Version version)
    {
        return _currentVersion.CompareTo(version) == 0;
    }

    private void SetShortcutCreated()
    {
        var licenseAgreement = JsonHelper.SafeDeserializeFile<LicenseAgreement>(_filePath) ?? new LicenseAgreement();
        licenseAgreement.IsShortcutCreated = true;

        File.WriteAllText(_filePath, JsonConvert.SerializeObject(licenseAgreement, Formatting.Indented));
    }
}
