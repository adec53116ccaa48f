/*
 * Decides whether a time-limited trial is granted and returns a license response saying so.
 * IsAuthorizedAsync derives a key from the launcher package version and uses it to name a registry
 * subkey, a hidden file in the user profile and a remote config file. Unless a virtual machine or
 * that remote file blocks the trial, it reads an AES-encrypted expiry date from both the registry
 * and the hidden file. A fresh trial is written to both places, or a missing copy is rebuilt from
 * the other one. Any loaded expiry is then checked against the date from an external time server.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zaltaria.Prodigi.Common.Helpers;
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Helpers;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Utils.SecretsHelpers;
using Microsoft.Win32;
using Resources = Zaltaria.Resources;

/// <summary>
/// Service used for managing the TrialService.
/// </summary>
public sealed class TrialService : ITrialService
{
    private readonly IPackageManagerService _packageManagerService;
    private readonly IOperatingSystemInformationController _operatingSystemInformationController;
    /// <summary>
    /// One response object is created per service and changed in place; every IsAuthorizedAsync
    /// call returns this same instance.
    /// </summary>
    private readonly LicenseAuthorizationResponse _trialLicense;

    private readonly IExternalDateTimeService _externalDateTimeService;

    private bool _isTrialAvailable;
    /// <summary>
    /// Set by IsAuthorizedAsync before any registry or file access, because the subkey name and the
    /// trial file name are both built from it.
    /// </summary>
    private string _trialRegistrySubKey;

    /// <summary>
    /// Trial service constructor
    /// </summary>
    /// <param name="packageManagerService">The package manager service to access services.</param>
    /// <param name="operatingSystemInformationController">The operating system controller to access the information.</param>
    /// <param name="externalDateTimeService">The external datetime service to get the current utc date from server</param>
    public TrialService(IPackageManagerService packageManagerService, IOperatingSystemInformationController operatingSystemInformationController, IExternalDateTimeService externalDateTimeService)
    {
        this._packageManagerService = packageManagerService;
        this._operatingSystemInformationController = operatingSystemInformationController;
        // The response starts as NotAuthorized, so a path that never sets AuthState still denies
        // the trial.
        this._trialLicense = new LicenseAuthorizationResponse(LicenseAuthState.NotAuthorized, default(NetworkQuality));
        this._externalDateTimeService = externalDateTimeService;
    }

    /// <summary>
    /// The hidden-folder constant and the key are joined directly with no separator, so this
    /// resolves to one entry inside the user profile folder.
    /// </summary>
    private string GetTrialDateFileName() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ProdigiConstants.HiddenProdigiSubFolderName + this._trialRegistrySubKey);

    /// <summary>
    /// Is authorized implementation
    /// </summary>
    /// <returns></returns>
    public async Task<LicenseAuthorizationResponse> IsAuthorizedAsync()
    {
        // See if we have a launcher package, if not => trial not available
        this._trialRegistrySubKey = this.GetLauncherVersion();

        // Evaluation stops at the first true test: a null key skips the remote lookup, and finding
        // a remote config named after the key denies the trial.
        var isTrialUnavailable = this._operatingSystemInformationController.IsRunningOnVirtualMachine() || this._trialRegistrySubKey == null || await this.CheckIfFileExists(this._trialRegistrySubKey);
        if (isTrialUnavailable)
        {
            this._trialLicense.AuthState = LicenseAuthState.NotAuthorized;
            return this._trialLicense;
        }

        var registry = await this.GetLocalMachineRegistry(this._trialRegistrySubKey);

        var trialFromRegistry = await this.GetTrialDateFromRegistry(registry);
        var trialFromFile = this.GetTrialDateFromFile();

        // Case order matters: the registry wins when both copies load, and the file is used only
        // when the registry has no readable value.
        switch (trialFromRegistry.trialState)
        {
            // Neither copy exists, so a new trial starts and sets its own expiry and state.
            case TrialDateState.NotFound when trialFromFile.trialState == TrialDateState.NotFound:
                await this.SaveTrialState(TrialWriteMode.NewTrial, registry, null);
                break;
            case TrialDateState.Loaded:
                // The registry copy is authoritative; it is written back to the file and its date
                // then decides the state.
                await this.SaveTrialState(TrialWriteMode.RestoreFile, null, trialFromRegistry.trial);
                break;
            case var _ when trialFromFile.trialState == TrialDateState.Loaded:
                // Reached when the registry value is missing or undecryptable but the file
                // decrypted; the registry is rewritten from the file.
                await this.SaveTrialState(TrialWriteMode.RestoreRegistry, registry, trialFromFile.trial);
                break;
            default:
                // For example, an undecryptable registry value with no file, or two undecryptable
                // copies, ends here.
                this._trialLicense.AuthState = LicenseAuthState.NotAuthorized;
                break;
        }

        registry?.Close();

        return this._trialLicense;
    }

    private string GetLauncherVersion()
    {
        var version = this._packageManagerService.GetLauncherPackage()?.Version.ToString();
        if (string.IsNullOrWhiteSpace(version))
        {
            NLogger.Error(StringTable.Lookup(-2133429689));
            return null;
        }

        // The encoded version is stripped of characters Windows forbids in file names, because the
        // result names a file locally and remotely.
        return string.Concat(SecretsManager.EncodeString(version).Where(ch => !ProdigiConstants.FORBIDDEN_CHARACTERS_WINDOWS_FILENAME.Contains(ch)));
    }

    /// <summary>
    /// Get empty subkey if not found
    /// </summary>
    private async Task<RegistryKey> GetLocalMachineRegistry(string subKey) =>
        await Task.Run(() =>
        {
            // Any exception from the 64-bit LocalMachine hive falls back to the CurrentUser hive
            // under Software, with the same trailing path.
            try
            {
                var registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                return registry.CreateSubKey($@"{StringTable.Lookup(-2133426970)}\{Resources.Secrets.prodigi}\{Resources.Secrets.trial}\{subKey}", true);
            }
            catch (Exception)
            {
                NLogger.Debug($@"Trying a local user registry.");
                var registry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                return registry.CreateSubKey($@"Software\{Resources.Secrets.prodigi}\{Resources.Secrets.trial}\{subKey}", true);
            }
        });

    private async Task<(TrialDateState trialState, string trial)> GetTrialDateFromRegistry(RegistryKey registry)
    {
        // A missing or non-string value counts as NotFound; a string that fails decryption,
        // including an empty one, counts as DecryptionFailed.
        var tupleTrialTimestampFound = await registry.GetValueAsync($@"{Resources.Secrets.expiry_date}") switch
        {
            string timestampValue => this.GetTrialDateFromTimestampSecret(timestampValue, out var decoded) ? (TrialDateState.Loaded, decoded) : (TrialDateState.DecryptionFailed, decoded),
            _ => (TrialDateState.NotFound, string.Empty)
        };
        return tupleTrialTimestampFound;
    }

    private (TrialDateState trialState, string trial) GetTrialDateFromFile()
    {
        if (!File.Exists(this.GetTrialDateFileName()))
        {
            return (TrialDateState.NotFound, string.Empty);
        }

        var trialTimestampFromFile = File.ReadAllText(this.GetTrialDateFileName());
        var timestampDecoded = this.GetTrialDateFromTimestampSecret(trialTimestampFromFile, out var decodedString);

        return timestampDecoded ? (TrialDateState.Loaded, decodedString) : (TrialDateState.DecryptionFailed, decodedString);
    }

    private bool GetTrialDateFromTimestampSecret(string encryptedTrialDate, out string trialDate)
    {
        // Null or empty input fails without calling the decryptor, so an empty file reads as
        // DecryptionFailed.
        if (string.IsNullOrEmpty(encryptedTrialDate))
        {
            trialDate = string.Empty;
            return false;
        }

        trialDate = string.Empty;
        try
        {
            // Any decryption exception is logged as a warning and reported as failure, with
            // trialDate left empty.
            trialDate = CryptographyHelper.AesDecrypt(SecretsManager.TrialDateEncryptionKey, encryptedTrialDate);
        }
        catch (Exception ex)
        {
            NLogger.Warn(StringTable.Lookup(-2133426795), ex);
            return false;
        }

        return true;
    }

    private async Task SaveTrialState(TrialWriteMode mode, RegistryKey registry, string trialDateFound)
    {
        var expirationDateNeedsUpdate = true;
        var encryptedTrialDate = string.Empty;
        // Restore modes receive decrypted text and encrypt it again before writing; a new trial
        // builds its own value below.
        if (trialDateFound != null && mode != TrialWriteMode.NewTrial)
        {
            encryptedTrialDate = CryptographyHelper.AesEncrypt(SecretsManager.TrialDateEncryptionKey, trialDateFound);
        }

        switch (mode)
        {
            case TrialWriteMode.RestoreRegistry:
                await registry.SetValueAsync($@"{Resources.Secrets.expiry_date}", encryptedTrialDate);
                break;
            case TrialWriteMode.RestoreFile:
                await IOHelper.CreateHiddenFileAsync(this.GetTrialDateFileName(), encryptedTrialDate);
                break;
            case TrialWriteMode.NewTrial:
                // A new trial expires 14 days after the server's current UTC date, with the time
                // of day kept.
                this._trialLicense.ExpirationDate = (await this._externalDateTimeService.GetCurrentUtcDateFromServerAsync()).AddDays(14);
                this._trialLicense.AuthState = LicenseAuthState.Authorized;
                // The invariant culture here matches the invariant parse in
                // ProceedToUpdateExpirationDate, so the stored text can be read back.
                encryptedTrialDate = CryptographyHelper.AesEncrypt(SecretsManager.TrialDateEncryptionKey, this._trialLicense.ExpirationDate.ToString(CultureInfo.InvariantCulture));
                await registry.SetValueAsync($@"{Resources.Secrets.expiry_date}", encryptedTrialDate);
                await IOHelper.CreateHiddenFileAsync(this.GetTrialDateFileName(), encryptedTrialDate);
                expirationDateNeedsUpdate = false;
                break;
        }

        // Only restore modes reach this, since a new trial clears the flag after setting its own
        // state.
        if (expirationDateNeedsUpdate && trialDateFound != null)
        {
            await this.ProceedToUpdateExpirationDate(trialDateFound);
        }
    }

    private async Task ProceedToUpdateExpirationDate(string trialDateFound)
    {
        // Text that does not parse under the invariant culture leaves the trial not authorized.
        switch (DateTime.TryParse(trialDateFound, CultureInfo.InvariantCulture, DateTimeStyles.None, out var expirationDateTimeFromSecretAndRegistry))
        {
            case true:
                {
                    // Dropping the time makes the expiry midnight of that day, so for example a
                    // server time of noon on that same day is already later and denies the trial.
                    this._trialLicense.ExpirationDate = expirationDateTimeFromSecretAndRegistry.Date;
                    var trialLicense = this._trialLicense;
                    trialLicense.AuthState = await this.CheckIfTrialIsStillValidAsync(this._trialLicense.ExpirationDate) ? LicenseAuthState.Authorized : LicenseAuthState.NotAuthorized;
                    break;
                }
            default:
                this._trialLicense.AuthState = LicenseAuthState.NotAuthorized;
                break;
        }
    }

    private async Task<bool> CheckIfTrialIsStillValidAsync(DateTime expirationDate)
    {
        var currentUtcDate = await this._externalDateTimeService.GetCurrentUtcDateFromServerAsync();
        // The comparison is inclusive: a server time exactly equal to the expiry still counts as
        // valid.
        return currentUtcDate <= expirationDate;
    }

    /// <summary>
    /// The remote name is the resources location, then the key, then ".config", with nothing added
    /// between them.
    /// </summary>
    private async Task<bool> CheckIfFileExists(string fileName) => await FileDownloadHelper.FileExistsAsync($@"{ProdigiConstants.EssentialResourcesLocation}{fileName}.config");
}
