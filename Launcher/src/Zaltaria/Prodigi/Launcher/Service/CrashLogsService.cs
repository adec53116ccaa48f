/*
 * Finds new crash logs reported by the operating system information controller, records each in
 * the crash-log repository and writes its message to a file on the desktop, then publishes a
 * dialog event when any were found. A check runs when callers invoke CheckForCrashLogs and,
 * through the subscription made in the constructor, on every EntryWrittenEvent. Sending crash logs
 * first gathers desktop .zip and .wer files, plus the matching application log files, into a
 * desktop folder and zips it. It then mails that archive through Microsoft Graph with a plain-text
 * system report (OS, CPU, RAM, packages, DLLs and TTS voices) and deletes the archive.
 * ArchiveCrashLogsAsync must finish before the archive is read, so the steps run in sequence.
 */
namespace Zaltaria.Prodigi.Launcher.Service
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using DynamicData;

    using Zaltaria.Prodigi.Common.Models.Persistances;
    using Zaltaria.Prodigi.Common.Wrappers.Storage;
    using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;
    using Zaltaria.Prodigi.Common.Wrappers.Systems;
    using Zaltaria.Prodigi.Launcher.Mappers;
    using Zaltaria.Prodigi.Launcher.Models.Persistance;
    using Zaltaria.Prodigi.Launcher.Service.Interfaces;
    using Zaltaria.Prodigi.Launcher.Service.Repositories;
    using Zaltaria.Prodigi.ProdigiCommon.Events;
    using Zaltaria.Prodigi.ProdigiCommon.Events.Systems;
    using Zaltaria.Prodigi.ProdigiCommon.Models;
    using Zaltaria.Prodigi.ProdigiCommon.Models.Apps;
    using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
    using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
    using Zaltaria.Prodigi.ProdigiCommon.Utils;
    using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Models;
    using Zaltaria.Resources;

    using Microsoft.Extensions.Configuration;
    using Microsoft.Graph.Models;

    using Prism.Events;

    public sealed class CrashLogsService : ICrashLogsService
    {
        private readonly ICrashLogsRepository crashLogsRepository;

        private readonly IEventAggregator eventAggregator;

        private readonly ILocalApplicationData localApplicationData;

        private readonly IProdigiLicenseAuthServiceClient prodigiLicenseAuthServiceClient;

        private readonly IDLLRepository dllRepository;

        private readonly ITtsSettingsRepository ttsSettingsRepository;

        private readonly IOperatingSystemInformationController operatingSystemInformationController;

        private readonly IEmailService emailService;

        private readonly IPackageManagerService packageManagerService;
        /// <summary>
        /// Read only for the recipient address, under the S2SConnectorEmailAddress key.
        /// </summary>
        private readonly IConfiguration configuration;

        public CrashLogsService(
            ICrashLogsRepository crashLogsRepository,
            IEventAggregator eventAggregator,
            ILocalApplicationData localApplicationData,
            IProdigiLicenseAuthServiceClient prodigiLicenseAuthServiceClient,
            IDLLRepository dllRepository,
            ITtsSettingsRepository ttsSettingsRepository,
            IOperatingSystemInformationController operatingSystemInformationController,
            IEmailService emailService,
            IPackageManagerService packageManagerService,
            IConfiguration configuration)
        {
            this.crashLogsRepository = crashLogsRepository;
            this.eventAggregator = eventAggregator;
            this.localApplicationData = localApplicationData;
            this.prodigiLicenseAuthServiceClient = prodigiLicenseAuthServiceClient;
            this.dllRepository = dllRepository;
            this.ttsSettingsRepository = ttsSettingsRepository;
            this.operatingSystemInformationController = operatingSystemInformationController;
            this.emailService = emailService;
            this.packageManagerService = packageManagerService;
            this.configuration = configuration;

            // Event-driven checks pass showDialog as true, so on this path crash logs whose
            // application name starts with "Launcher" are skipped.
            this.eventAggregator.GetEvent<EntryWrittenEvent>().Subscribe(this.OnCrashLogGenerated);
        }

        public Task<bool> CheckForCrashLogs()
        {
            // Passes showDialog as false, so launcher crash logs are recorded here, and any dialog
            // event is published with false.
            return this.CheckForCrashLogs(false);
        }

        public async Task<bool> SendCrashLogsEmailAsync()
        {
            // Must name the same desktop file that ArchiveCrashLogsAsync creates, because
            // File.ReadAllBytes below reads it after archiving.
            string archivePath = Path.Combine(
                this.localApplicationData.GetFolderPath(FolderType.Desktop),
                "Prodigi Crash Logs.zip");
            await this.ArchiveCrashLogsAsync();

            ItemBody itemBody = new()
            {
                ContentType = BodyType.Text,
                Content = await this.GetSystemReportAsync()
            };

            // The send result is returned unchanged. If this call throws, the archive is left on
            // the desktop, because the delete below is not reached.
            bool result = await this.emailService.SendEmailAsync(
                "Prodigi Crash Logs: ",
                itemBody,
                [
                    new Recipient
                    {
                        // IConfiguration returns null for a missing key, so the recipient address
                        // is null when the setting is absent.
                        EmailAddress = new EmailAddress
                        {
                            Address = this.configuration["S2SConnectorEmailAddress"]
                        }
                    }
                ],
                [
                    new FileAttachment
                    {
                        // The whole archive is loaded into memory as the attachment's bytes.
                        OdataType = "#microsoft.graph.fileAttachment",
                        Name = "Prodigi Crash Logs.zip",
                        ContentType = "application/zip",
                        ContentBytes = File.ReadAllBytes(archivePath),
                    }
                ]);

            // Only the archive is removed; the folder of collected logs stays on the desktop.
            await this.localApplicationData.DeleteItemAsync("Prodigi Crash Logs.zip", FolderType.Desktop);

            return result;
        }

        /// <summary>
        /// The count covers only logs that were both unknown to the repository and not filtered
        /// out, so the method returns true only when at least one new file was written.
        /// </summary>
        private async Task<bool> CheckForCrashLogs(bool showDialog)
        {
            int crashLogCount = 0;

            IEnumerable<CrashLog> crashLogs = this.operatingSystemInformationController.GetCrashLogs();
            foreach (CrashLog crashLog in crashLogs)
            {
                bool crashLogExists = await this.crashLogsRepository.CrashLogExistsAsync(crashLog);

                // With showDialog true, a launcher log is neither stored nor written. Because it
                // never reaches the repository, a later call with false still finds it as new.
                if (!crashLogExists && !IsLauncherCrashLogFromEvent(showDialog, crashLog))
                {
                    await this.crashLogsRepository.AddCrashLogAsync(crashLog);

                    // The file takes the .zip name from GetLogFileName, yet its content is the
                    // message text (empty when the message is null). ArchiveCrashLogsAsync picks
                    // these files up by that extension.
                    await this.localApplicationData.CreateFileAsync(crashLog.Message ?? string.Empty, GetLogFileName(crashLog), FolderType.Desktop);

                    crashLogCount++;
                }
            }

            bool result = crashLogCount > 0;

            if (result)
            {
                NLogger.Info($@"Found {crashLogCount} new Prodigi crash log(s)");
                // Subscribers receive showDialog as the payload, so they can tell an event-driven
                // check from a direct call.
                this.eventAggregator.GetEvent<CrashLogsDialogEvent>().Publish(showDialog);
            }

            return result;
        }

        /// <summary>
        /// Report order: OS, CPU and RAM lines, each a label from the string table followed by the
        /// value. Then come a heading line, package versions and DLL versions, then a second
        /// heading line and the TTS voice list.
        /// </summary>
        public async Task<string> GetSystemReportAsync()
        {
            StringBuilder builder = new StringBuilder();

            OSInfo osInfo = this.operatingSystemInformationController.GetOperatingSystemInfo();
            CPUInfo cpuInfo = this.operatingSystemInformationController.GetCPUInfo();
            RAMInfo ramInfo = this.operatingSystemInformationController.GetRAMInfo();

            builder.AppendLine($"{StringTable.Lookup(-2133426339)}{StringTable.Lookup(-2133426513)}{osInfo.ToString()}");
            builder.AppendLine($"{StringTable.Lookup(-2133426325)}{StringTable.Lookup(-2133426513)}{cpuInfo.ToString()}");
            builder.AppendLine($"{StringTable.Lookup(-2133426312)}{StringTable.Lookup(-2133426513)}{ramInfo.ToString(true)}");
            builder.AppendLine(StringTable.Lookup(-2133426423));
            builder.AppendLine(await this.GetPackageInfoAsync());
            builder.AppendLine(await this.GetInstalledDllReportAsync());
            builder.AppendLine(StringTable.Lookup(-2133426411));
            builder.AppendLine(this.GetTtsInformation());

            return builder.ToString();
        }

        private async Task<string> GetPackageInfoAsync()
        {
            // The names of the authorized packages restrict which product-log packages are
            // reported.
            IEnumerable<AppBase> apps = await this.prodigiLicenseAuthServiceClient.GetAuthorizedApplicationsAsync();

            List<string> appNames = apps
                .Select(app => app.PackageName)
                .ToList();

            StringBuilder packageInfoBuilder = new StringBuilder();

            // Because && binds tighter than ||, a package passes if its name has the product-log
            // prefix and is an authorized name, or if it starts with the second table prefix.
            IEnumerable<ProdigiPackage> installedPackages = this.packageManagerService.GetProdigiPackages(
                x => x.Name.StartsWith("ProductLogs_") && appNames.Contains(x.Name) || x.Name.StartsWith(StringTable.Lookup(-2133426508)));

            foreach (ProdigiPackage installedPackage in installedPackages)
            {
                // Null entries are skipped, and so are packages for which the mapper gives no
                // display string.
                if (installedPackage != null)
                {
                    ReadableString? packageString = VersionMapper.GetPackageInfo(installedPackage);
                    if (packageString != null)
                    {
                        packageInfoBuilder.AppendLine(packageString.DisplayString);
                    }
                }
            }

            // Trim drops the final newline, so the caller's AppendLine does not leave a blank line
            // after the package list.
            return packageInfoBuilder.ToString().Trim();
        }

        private async Task<string> GetInstalledDllReportAsync()
        {
            StringBuilder builder = new StringBuilder();

            List<InstalledDLL> installedDlls = await this.dllRepository.GetInstalledDLLsAsync();

            foreach (InstalledDLL installedDll in installedDlls)
            {
                ReadableString? versionString;
                // The DLL variant picks the format: the first table value uses the tts version
                // resource, and the second uses the ocr version resource.
                if (installedDll.Variant == StringTable.Lookup(-2133426400))
                {
                    versionString = ReadableString.Format(Common.about_tts_version, installedDll.VersionString);
                }
                else if (installedDll.Variant == StringTable.Lookup(-2133426370))
                {
                    versionString = ReadableString.Format(Common.about_ocr_version, installedDll.VersionString);
                }
                else
                {
                    versionString = string.Empty;
                }

                if (versionString != null)
                {
                    builder.AppendLine(versionString.DisplayString);
                }
            }

            return builder.ToString();
        }

        private string GetTtsInformation()
        {
            StringBuilder builder = new StringBuilder();

            IEnumerable<InstalledTtsVoice> voices = this.ttsSettingsRepository.GetInstalledTtsVoices();

            foreach (InstalledTtsVoice voice in voices)
            {
                // Each installed voice becomes one line of the form "variant | version".
                builder.AppendLine($@"{voice.Variant} | {voice.VersionString}");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Only top-level desktop files are scanned. Each .zip is moved into the folder, and each
        /// .wer is copied, so the .wer originals stay on the desktop. Application logs are copied
        /// once for each distinct base name, then the folder is zipped into an archive beside it.
        /// </summary>
        public async Task ArchiveCrashLogsAsync()
        {
            string desktopPath = this.localApplicationData.GetFolderPath(FolderType.Desktop);
            string logsFolderPath = Path.Combine(desktopPath, "Prodigi Crash Logs");
            List<string> uniqueLogs = new List<string>();
            await this.localApplicationData.CreateFolderAsync("Prodigi Crash Logs", FolderType.Desktop);

            string[] files = System.IO.Directory.GetFiles(desktopPath);

            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                string extension = Path.GetExtension(file);

                if (extension.Equals(".zip"))
                {
                    // The base name runs up to the first dot. For example, "Editor.zip" gives
                    // "Editor", and "Editor - 1.2.zip" gives "Editor - 1"; that base name is the
                    // log file name searched for.
                    string zipName = fileName.Split('.')[0];
                    if (!uniqueLogs.Contains(zipName))
                    {
                        uniqueLogs.Add(zipName);
                        this.CopyApplicationLogFile(zipName, logsFolderPath);
                    }

                    // This File.Move overload throws IOException if the folder already holds a
                    // file of that name from an earlier run.
                    File.Move(file, Path.Combine(logsFolderPath, fileName));
                }
                else if (extension.Equals(".wer"))
                {
                    // Overwrites a file of that name that the folder holds from an earlier run.
                    File.Copy(file, Path.Combine(logsFolderPath, fileName), true);
                }
            }

            // ZipFile.CreateFromDirectory throws if the destination exists, so any earlier archive
            // is deleted first. The archive is written outside the folder it compresses, so it
            // never contains itself.
            await this.localApplicationData.DeleteItemAsync("Prodigi Crash Logs.zip", FolderType.Desktop);
            ZipFile.CreateFromDirectory(logsFolderPath, Path.Combine(desktopPath, "Prodigi Crash Logs.zip"));
        }

        public void CopyApplicationLogFile(string logFileName, string destinationPath)
        {
            // Logs are searched under two roots in local application data. Each root has its own
            // try block, so a failure in one root leaves only that root's list empty.
            DirectoryInfo localAppData = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            if (localAppData.Exists)
            {
                IEnumerable<FileInfo> fileListInProdigiAppData;
                try
                {
                    DirectoryInfo prodigiOnlineAppDataLogDir = new(Path.Combine(localAppData.FullName, "Prodigi"));
                    fileListInProdigiAppData = prodigiOnlineAppDataLogDir.EnumerateFiles(logFileName + ".log", new EnumerationOptions() { IgnoreInaccessible = true, RecurseSubdirectories = true });
                }
                catch
                {
                    NLogger.Warn(@"Something went wrong scanning Prodigi log files: " + logFileName);
                    fileListInProdigiAppData = Array.Empty<FileInfo>();
                }

                IEnumerable<FileInfo> fileListInWoAppData;
                try
                {
                    // One log name is mapped to a folder name from the string table; every other
                    // log name is used as its own folder name.
                    string folderName = logFileName != @"ProdigiOnlineLauncher" ? logFileName : StringTable.Lookup(-2133430186);
                    DirectoryInfo zaltariaAppData = new(Path.Combine(localAppData.FullName, "ZaltariaLtd"));
                    // First throws when no directory matches. That exception is caught below and
                    // yields an empty list for this root.
                    DirectoryInfo productLogs = zaltariaAppData.EnumerateDirectories("ProductLogs_" + folderName + "Prodigi_StateCode*_V2").First(x => x.Name.Contains(folderName, StringComparison.OrdinalIgnoreCase));
                    DirectoryInfo appDataLogDir = new DirectoryInfo(Path.Combine(productLogs.FullName, "Logs"));
                    fileListInWoAppData = appDataLogDir.EnumerateFiles(logFileName + ".log", new EnumerationOptions() { IgnoreInaccessible = true, RecurseSubdirectories = true });
                }
                catch
                {
                    NLogger.Warn(@"Something went wrong scanning WoAppData log files: " + logFileName);
                    fileListInWoAppData = Array.Empty<FileInfo>();
                }

                IEnumerable<FileInfo> fileList = fileListInProdigiAppData.Concat(fileListInWoAppData);
                List<FileInfo> oldFileList = this.GetOldLogFiles(fileList, logFileName);
                // This holds when the list is empty or holds only the null that GetOldLogFiles
                // adds when no numbered log is found.
                if (oldFileList.All(x => x == null))
                {
                    NLogger.Warn(@"Unable to get Prodigi logs. Log name: " + logFileName);
                }
                else
                {
                    foreach (FileInfo file in oldFileList)
                    {
                        if (file != null && file.Exists)
                        {
                            // Copies overwrite files in the destination. If both roots hold a file
                            // of the same name, the one from the second root is copied last and
                            // remains.
                            file.CopyTo(Path.Combine(destinationPath, file.Name), true);
                        }
                    }
                }
            }
            else
            {
                NLogger.Warn(@"Unable to find application data folder. Logs will not be generated.");
            }
        }

        /// <summary>
        /// Returns every exact "&lt;name&gt;.log" match, then one more entry: the newest
        /// "&lt;name&gt;.&lt;digits&gt;.log" by LastWriteTime, or null if none matches. For
        /// example, given App.log, App.1.log and a newer App.2.log with name "App", the result is
        /// App.log then App.2.log.
        /// </summary>
        private List<FileInfo> GetOldLogFiles(IEnumerable<FileInfo> fileList, string logFileName)
        {
            List<FileInfo> oldFileList = new List<FileInfo>();
            oldFileList.AddRange(fileList.Where(x => x.Name.Equals(logFileName + ".log", StringComparison.OrdinalIgnoreCase)));
            oldFileList.Add(
                fileList.OrderByDescending(x => x.LastWriteTime).Where(
                                    x => Regex.IsMatch(x.Name, $@"{logFileName}\.\d{{1,}}\.log", RegexOptions.IgnoreCase))
                                .FirstOrDefault());
            return oldFileList;
        }

        /// <summary>
        /// async void: the publisher of the event cannot observe the check, so a failing check is
        /// logged here.
        /// </summary>
        private async void OnCrashLogGenerated()
        {
            try
            {
                await this.CheckForCrashLogs(showDialog: true);
            }
            catch (Exception exception)
            {
                NLogger.Error(@"Checking for new crash logs failed", exception);
            }
        }

        private static bool IsLauncherCrashLogFromEvent(bool showDialog, CrashLog crashLog) => crashLog.ApplicationName.StartsWith("Launcher", StringComparison.InvariantCultureIgnoreCase) && showDialog;

        private static string GetLogFileName(CrashLog crashLog)
        {
            // Colons are not allowed in Windows file names, so they become dots. A time of
            // 14:05:09 ends the name as "-14.05.09", giving "<app> - yyyy-MM-dd-14.05.09.zip".
            string timeString = crashLog.TimeGenerated.ToString("yyyy-MM-dd-HH:mm:ss").Replace(':', '.');
            return $@"{crashLog.ApplicationName} - {timeString}.zip";
        }
    }
}
