using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using Xunit;
using Zaltaria.Prodigi.Common.Helpers;
using Zaltaria.Prodigi.Common.Windows.Wrappers.Systems;
using Zaltaria.Prodigi.Launcher.Service;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Utils.SecretsHelpers;
using Secrets = Zaltaria.Resources.Secrets;

/// <summary>
/// The launcher's trial with the stand-in server (stubs/server/server.py) as time and resource server, the
/// machine's registry and hidden file as its two copies. A trial record already on the machine is put back after.
/// </summary>
public sealed class TrialServiceTests : IDisposable
{
    private readonly Process _server;
    private readonly int _port;
    /// <summary>
    /// A new temporary folder per instance, handed to the server with --files.
    /// </summary>
    private readonly string _files = Path.Combine(Path.GetTempPath(), $"prodigi-trial-{Guid.NewGuid():N}");
    /// <summary>
    /// The launcher version, encoded and stripped of characters Windows forbids in file names; it
    /// names both the registry subkey and the hidden file.
    /// </summary>
    private readonly string _key;
    private readonly string _filePath;
    /// <summary>
    /// Null when nothing was stored; object because registry reads return object.
    /// </summary>
    private readonly object? _savedRegistry;
    private readonly string? _savedFile;

    public TrialServiceTests()
    {
        _port = StandInServer.FreePort();
        _server = StandInServer.Start(_port, $"--files \"{_files}\"");
        ProdigiConstants.EssentialResourcesLocation = $"http://127.0.0.1:{_port}/resources/";

        string version = new PackageManagerService().GetLauncherPackage()!.Version.ToString();
        _key = string.Concat(SecretsManager.EncodeString(version).Where(ch => !ProdigiConstants.FORBIDDEN_CHARACTERS_WINDOWS_FILENAME.Contains(ch)));
        _filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ProdigiConstants.HiddenProdigiSubFolderName + _key);
        using (RegistryKey record = Record())
        {
            _savedRegistry = record.GetValue(Secrets.expiry_date);
            record.DeleteValue(Secrets.expiry_date, false);
        }
        // Read before DeleteFile so Dispose can write it back.
        _savedFile = File.Exists(_filePath) ? File.ReadAllText(_filePath) : null;
        DeleteFile();
    }

    private TrialService Trial(string? timeServer = null) =>
        new(new PackageManagerService(), new OperatingSystemInformationController(), new ExternalDateTimeService(new ConfigurationBuilder()
            .AddInMemoryCollection(new[] { new KeyValuePair<string, string>(ProdigiConstants.CONFIG_TIME_SERVER_URL, timeServer ?? $"http://127.0.0.1:{_port}/time") }).Build()));

    /// <summary>The registry key the trial uses: the machine's, else the user's.</summary>
    private RegistryKey Record()
    {
        // Any exception from the machine hive, for example missing rights, falls back to the user
        // hive under Software; CreateSubKey opens the key writable and creates it if absent.
        try
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .CreateSubKey($@"{StringTable.Lookup(-2133426970)}\{Secrets.prodigi}\{Secrets.trial}\{_key}", true);
        }
        catch (Exception)
        {
            return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)
                .CreateSubKey($@"Software\{Secrets.prodigi}\{Secrets.trial}\{_key}", true);
        }
    }

    private string? RegistryCopy()
    {
        using RegistryKey record = Record();
        // Null when the value is absent or not a string.
        return record.GetValue(Secrets.expiry_date) as string;
    }

    private void SetCopies(string? registry, string? file)
    {
        using (RegistryKey record = Record())
        {
            // A null registry argument removes the value; false suppresses the error when it is
            // already missing.
            if (registry == null) record.DeleteValue(Secrets.expiry_date, false);
            else record.SetValue(Secrets.expiry_date, registry);
        }
        // The file is always removed first, so a null file argument leaves none.
        DeleteFile();
        if (file != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllText(_filePath, file);
        }
    }

    private void DeleteFile()
    {
        if (File.Exists(_filePath))
        {
            // Attributes are reset first because File.Delete fails on a read-only file.
            File.SetAttributes(_filePath, FileAttributes.Normal);
            File.Delete(_filePath);
        }
    }

    /// <summary>
    /// Invariant culture, the same format the first test uses for its expected expiry string.
    /// </summary>
    private static string Encrypted(DateTime date) => CryptographyHelper.AesEncrypt(SecretsManager.TrialDateEncryptionKey, date.ToString(CultureInfo.InvariantCulture));

    private static string Decrypted(string stored) => CryptographyHelper.AesDecrypt(SecretsManager.TrialDateEncryptionKey, stored);

    [Fact]
    public async Task NewTrialRunsFourteenDaysFromServerTimeAndIsLoadedAndRestoredFromEitherCopy()
    {
        // The constructor cleared both copies, so this start creates a new trial.
        LicenseAuthorizationResponse first = await Trial().IsAuthorizedAsync();

        Assert.Equal(LicenseAuthState.Authorized, first.AuthState);
        // Allows one minute either side of now plus 14 days.
        Assert.InRange(first.ExpirationDate, DateTime.UtcNow.AddDays(14).AddMinutes(-1), DateTime.UtcNow.AddDays(14).AddMinutes(1));
        string stored = RegistryCopy()!;
        string expiry = first.ExpirationDate.ToString(CultureInfo.InvariantCulture);
        // Both copies hold the identical ciphertext.
        Assert.Equal(stored, File.ReadAllText(_filePath));
        Assert.Equal(expiry, Decrypted(stored));

        // Next start with the file removed: loaded from the registry, the file written again.
        DeleteFile();
        LicenseAuthorizationResponse fromRegistry = await Trial().IsAuthorizedAsync();
        Assert.Equal(LicenseAuthState.Authorized, fromRegistry.AuthState);
        // A loaded trial reports the date only: an expiry of 14:30 on some day loads as that day's
        // midnight.
        Assert.Equal(first.ExpirationDate.Date, fromRegistry.ExpirationDate);
        Assert.Equal(expiry, Decrypted(File.ReadAllText(_filePath)));

        // Next start with the registry value removed: loaded from the file, the registry written again.
        SetCopies(null, stored);
        LicenseAuthorizationResponse fromFile = await Trial().IsAuthorizedAsync();
        Assert.Equal(LicenseAuthState.Authorized, fromFile.AuthState);
        Assert.Equal(first.ExpirationDate.Date, fromFile.ExpirationDate);
        Assert.Equal(expiry, Decrypted(RegistryCopy()!));
    }

    [Fact]
    public async Task PastTheExpiryDayTheTrialIsRefusedWhicheverCopyHoldsIt()
    {
        // The expiry day counts from its midnight: today at 23:59 is already over.
        string expired = Encrypted(DateTime.UtcNow.Date.AddHours(23).AddMinutes(59));
        // Only the registry holds the expired date here; below, only the file does.
        SetCopies(expired, null);
        Assert.Equal(LicenseAuthState.NotAuthorized, (await Trial().IsAuthorizedAsync()).AuthState);

        SetCopies(null, expired);
        Assert.Equal(LicenseAuthState.NotAuthorized, (await Trial().IsAuthorizedAsync()).AuthState);
    }

    [Fact]
    public async Task BrokenCopiesAreRefusedAndNotReplacedByANewTrial()
    {
        // Dropping the first four characters corrupts the ciphertext; the file copy holds plain
        // text that is no date at all.
        string broken = Encrypted(DateTime.UtcNow.AddDays(3)).Substring(4);
        SetCopies(broken, "not a trial date");

        Assert.Equal(LicenseAuthState.NotAuthorized, (await Trial().IsAuthorizedAsync()).AuthState);
        // Both broken copies stay exactly as written.
        Assert.Equal(broken, RegistryCopy());
        Assert.Equal("not a trial date", File.ReadAllText(_filePath));
    }

    [Fact]
    public async Task AFileNamedAfterTheVersionOnTheResourceServerRefusesTheTrial()
    {
        // The file is empty; only its name in the server's folder matters.
        File.WriteAllText(Path.Combine(_files, _key + ".config"), string.Empty);

        Assert.Equal(LicenseAuthState.NotAuthorized, (await Trial().IsAuthorizedAsync()).AuthState);
        // Refusal writes neither copy.
        Assert.Null(RegistryCopy());
        Assert.False(File.Exists(_filePath));
    }

    [Fact]
    public async Task WithoutTheTimeServerNoTrialStarts()
    {
        // Nothing listens on a newly freed port, so the time request fails; any exception type
        // passes.
        await Assert.ThrowsAnyAsync<Exception>(() => Trial($"http://127.0.0.1:{StandInServer.FreePort()}/time").IsAuthorizedAsync());

        Assert.Null(RegistryCopy());
        Assert.False(File.Exists(_filePath));
    }

    public void Dispose()
    {
        // Kill throws if the server already exited; that is ignored so the restore still runs.
        try { _server.Kill(); } catch (InvalidOperationException) { }
        // Copies that were absent at the start stay absent; a saved registry value that is not a
        // string is restored as absent.
        SetCopies(_savedRegistry as string, _savedFile);
        Directory.Delete(_files, true);
    }
}
