/*
 * Builds a support bundle: a text report of OS, CPU and RAM details, package versions, TTS and OCR
 * library versions and installed voices, plus the entitlement and e-mail when known.
 * SaveSupportInformationsToDesktopAsync writes that report into a ProdigiSupportFiles folder under
 * the base executing directory, copies one application log per setting scope into the same folder,
 * and zips the folder onto the desktop. GetSystemInfoAsync assembles the report text from three
 * private helpers, each returning its own section, and can also be called on its own. Failures
 * after the folder is created are logged and turned into a false result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Zaltaria.Prodigi.Common.Models.Persistances;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.Launcher.Mappers;
using Zaltaria.Prodigi.Launcher.Models.Persistance;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.Service.Repositories;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Licenses;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Models;

internal sealed class SettingsExportService : ISettingsExportService
{
	private readonly IProdigiLicenseAuthServiceClient _prodigiLicenseAuthServiceClient;
	private readonly IOperatingSystemInformationController _operatingSystemInformationController;
	private readonly IPackageManagerService _packageManagerService;
	private readonly IDLLRepository _dllRepository;
	private readonly ITtsSettingsRepository _ttsSettingsRepository;
	private readonly ICrashLogsService _crashLogsService;
	private readonly ILocalApplicationData _localApplicationData;

	public SettingsExportService(IProdigiLicenseAuthServiceClient prodigiLicenseAuthServiceClient,
		IOperatingSystemInformationController operatingSystemInformationController,
		IPackageManagerService packageManagerService,
		IDLLRepository dllRepository,
		ITtsSettingsRepository ttsSettingsRepository,
		ICrashLogsService crashLogsService,
		ILocalApplicationData localApplicationData)
	{
		_prodigiLicenseAuthServiceClient = prodigiLicenseAuthServiceClient;
		_operatingSystemInformationController = operatingSystemInformationController;
		_packageManagerService = packageManagerService;
		_dllRepository = dllRepository;
		_ttsSettingsRepository = ttsSettingsRepository;
		_crashLogsService = crashLogsService;
		_localApplicationData = localApplicationData;
	}


	public async Task<bool> SaveSupportInformationsToDesktopAsync()
	{
		string fullFolderPath = _localApplicationData.GetFolderPath(FolderType.BaseExecutingDirectory);
		string zipFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "PRODIGI_NVDA_SUPPORT.zip");
		// This must name the same folder that CreateFolderAsync creates below, ProdigiSupportFiles
		// under the base executing directory; if the two drift apart the report write has no
		// folder to land in.
		string supportDirectoryPath = Path.Combine(fullFolderPath, "ProdigiSupportFiles");



		// Runs outside the try, so an exception here reaches the caller instead of producing
		// false.
		await _localApplicationData.CreateFolderAsync("ProdigiSupportFiles",
			FolderType.BaseExecutingDirectory);

		try
		{
			LicenseDto? license = await _prodigiLicenseAuthServiceClient.GetCurrentSubscriptionAsync();
			UserSession? userSession = await _prodigiLicenseAuthServiceClient.GetLastUserSessionAsync();
			string systemInfo = await GetSystemInfoAsync();
			// The name carries the local time to the second, and the folder is never emptied, so
			// reports from earlier exports stay beside the new one and are zipped with it.
			string supportInfoFilePath = Path.Combine(supportDirectoryPath, $"supportInfo_{DateTime.Now:yyyyMMdd_HHmmss}.txt");

			var report = new StringBuilder(systemInfo);
			license.IfNotNull(_ => report.AppendLine($"Entitlement: {license?.EntitlementId}"));

			// The e-mail line is written only when the session, its user information and the
			// e-mail are all present.
			string? email = userSession?.UserInformation?.Email;
			if (email != null)
			{
				report.AppendLine($"Email: {email}");
			}

			await File.WriteAllTextAsync(supportInfoFilePath, report.ToString());

			foreach (string scope in SettingScope.ALL_SCOPES)
			{
				_crashLogsService.CopyApplicationLogFile(scope, supportDirectoryPath);
			}

			// ZipFile.CreateFromDirectory throws if the target zip already exists, so any earlier
			// bundle is removed first; File.Delete does nothing when the file is absent.
			File.Delete(zipFilePath);
			ZipFile.CreateFromDirectory(supportDirectoryPath, zipFilePath);
			return true;

		}
		catch (Exception ex)
		{
			// The exception is logged and false is returned, so the caller learns of the failure
			// only through the result.
			NLogger.Error($"Exception caught while trying to save the support information: ", ex, "System Settings Screen", 99);
			return false;
		}
	}

	/// <summary>
	/// Sections come in a fixed order: hardware lines, a dashed separator, package and library
	/// versions, a second separator, then voices.
	/// </summary>
	public async Task<string> GetSystemInfoAsync()
	{
		var fullSupportInformation = new StringBuilder();
		OSInfo oSInfo = _operatingSystemInformationController.GetOperatingSystemInfo();
		CPUInfo cpuInfo = _operatingSystemInformationController.GetCPUInfo();
		RAMInfo ramInfo = _operatingSystemInformationController.GetRAMInfo();
		fullSupportInformation.AppendLine($"OS: {oSInfo}");
		fullSupportInformation.AppendLine($"CPU: {cpuInfo}");
		fullSupportInformation.AppendLine($"RAM: {ramInfo.ToString(false)}");
		fullSupportInformation.AppendLine("------");

		fullSupportInformation.AppendLine(await GetInstalledAppsVersionAsync());
		fullSupportInformation.AppendLine(await GetInstalledDLLSVersionAsync());
		fullSupportInformation.AppendLine("-----");
		fullSupportInformation.AppendLine(GetLanguagesInstalled());
		return fullSupportInformation.ToString();
	}

	private async Task<string> GetInstalledAppsVersionAsync()
	{
		var installedApps = new StringBuilder();
		// This is a lazy projection, so each Contains call in the package filter below walks the
		// authorised list again.
		var apps = (await _prodigiLicenseAuthServiceClient.GetAuthorizedApplicationsAsync())
			.Select(app => app.PackageName);
		// A package is listed if it starts with com.zaltaria and is an authorised application, or
		// if it is the Java launcher, which is listed whether authorised or not.
		IEnumerable<ProdigiPackage> packagesFound = _packageManagerService.GetProdigiPackages(
			p => (p.Name.StartsWith("com.zaltaria") && apps.Contains(p.Name))
				|| p.Name.StartsWith("com.zaltaria.app.javaLauncher"));
		// Null packages and packages whose mapped info is null are skipped rather than written as
		// blank lines.
		foreach (ProdigiPackage p in packagesFound)
		{
			if (p != null)
			{
				ReadableString packageInfo = VersionMapper.GetPackageInfo(p);
				if (packageInfo != null)
				{
					installedApps.AppendLine(packageInfo.DisplayString);
				}
			}
		}
		// Trimming drops the final newline, so the caller's AppendLine does not leave an empty
		// line after this section; with no matches the section is an empty line.
		return installedApps.ToString().Trim();
	}

	private async Task<string> GetInstalledDLLSVersionAsync()
	{
		var dlls = new StringBuilder();
		List<InstalledDLL> installedDLLs = await _dllRepository.GetInstalledDLLsAsync();
		foreach (InstalledDLL installedDll in installedDLLs)
		{
			// Only tts and ocr entries get a formatted version line; any other variant goes
			// through the empty-string cast instead.
			ReadableString? versionLine = installedDll.Variant switch
			{
				"tts" => ReadableString.Format(Zaltaria.Resources.Common.about_tts_version, installedDll.VersionString!),
				"ocr" => ReadableString.Format(Zaltaria.Resources.Common.about_ocr_version, installedDll.VersionString!),
				_ => (ReadableString)string.Empty
			};
			if (versionLine is not null)
			{
				dlls.AppendLine(versionLine.DisplayString);
			}
		}
		// Unlike the package section this is not trimmed, so its last newline plus the caller's
		// AppendLine leaves a blank line before the separator.
		return dlls.ToString();
	}

	private string GetLanguagesInstalled()
	{
		var languagesInstalled = new StringBuilder();

		// Each voice becomes one Variant/VersionString line; with no voices the section is empty.
		foreach (InstalledTtsVoice voice in _ttsSettingsRepository.GetInstalledTtsVoices())
			languagesInstalled.AppendLine($"{voice.Variant}/{voice.VersionString}");

		return languagesInstalled.ToString();
	}
}
