using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Castle.DynamicProxy;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using Xunit;
using Zaltaria.Prodigi.Common.Models.Persistances;
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.Launcher.DI.Module;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Data;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Licenses;
using Zaltaria.Prodigi.ProdigiCommon.DI.Module;
using Zaltaria.Prodigi.ProdigiCommon.Events;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Apps;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

/// <summary>The process-wide folders and database these tests point elsewhere: not in parallel with others.</summary>
[CollectionDefinition(nameof(ReportsCollection), DisableParallelization = true)]
public sealed class ReportsCollection
{
}

/// <summary>
/// Support information and crash logs, through the services as the launcher's modules register them. Each test gets
/// its own desktop, data folder (Mono reads XDG_DESKTOP_DIR / XDG_DATA_HOME), event log and database.
/// </summary>
[Collection(nameof(ReportsCollection))]
public sealed class ReportsTests : IDisposable
{
    /// <summary>
    /// All of a test's folders live under one GUID-named root, deleted as a whole.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), $"prodigi-reports-{Guid.NewGuid():N}");
    private readonly string _desktop;
    private readonly string _logs;
    private readonly Answers _licence = new();
    private readonly IEventAggregator _events = new EventAggregator();
    /// <summary>
    /// Captured before the constructor changes them, so Dispose can restore the earlier values;
    /// restoring a null removes the variable again.
    /// </summary>
    private readonly Dictionary<string, string> _environment = new[] { "XDG_DESKTOP_DIR", "XDG_DATA_HOME", "MONO_EVENTLOG_TYPE" }
        .ToDictionary(name => name, Environment.GetEnvironmentVariable);
    /// <summary>
    /// DatabasePath is static, so its value is saved here and put back in Dispose.
    /// </summary>
    private readonly string _databasePath = DataContext.DatabasePath;

    public ReportsTests()
    {
        // The program's own log opens in the usual folder, not in this test's.
        NLogger.Trace(nameof(ReportsTests));
        _desktop = Directory.CreateDirectory(Path.Combine(_root, "Desktop")).FullName;
        // The logs folder under the redirected data home is where tests place application logs for
        // the services to collect.
        _logs = Directory.CreateDirectory(Path.Combine(_root, "data", "Prodigi", "Logs")).FullName;
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", _desktop);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "data"));
        // The local: prefix keeps event-log entries in files under this test's root.
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(_root, "eventlog"));
        // Set before the first DataContext is created, so the migration builds the schema in the
        // new file.
        DataContext.DatabasePath = Path.Combine(_root, "prodigi.db");
        using var db = new DataContext();
        db.Database.Migrate();
        // Two engine entries and one voice, whose versions the support report and the crash mail
        // list.
        db.InstalledDLLs.AddRange(new InstalledDLL { Variant = "tts", VersionString = "1.2" }, new InstalledDLL { Variant = "ocr", VersionString = "3.4" });
        db.InstalledTtsVoices.Add(new InstalledTtsVoice { Variant = "English", VersionString = "5.6" });
        db.SaveChanges();

        // Default licence answers; a test replaces an entry to change what the proxy returns from
        // then on.
        _licence.Of["GetCurrentSubscriptionAsync"] = _ => Task.FromResult<LicenseDto?>(new LicenseDto { EntitlementId = "ent-7" });
        _licence.Of["GetLastUserSessionAsync"] = _ => Task.FromResult<UserSession?>(new UserSession { UserInformation = new UserInformation { Email = "user@example.com" } });
        _licence.Of["GetAuthorizedApplicationsAsync"] = _ => Task.FromResult<IEnumerable<AppBase>>(new[] { new AppBase { PackageName = "com.zaltaria.app.reader" } });
    }

    public void Dispose()
    {
        foreach (KeyValuePair<string, string> variable in _environment)
        {
            Environment.SetEnvironmentVariable(variable.Key, variable.Value);
        }
        DataContext.DatabasePath = _databasePath;
        // IO failures while deleting are swallowed, leaving the folder behind instead of failing
        // the test.
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }

    private sealed class Answers : IInterceptor
    {
        public readonly Dictionary<string, Func<object[], object>> Of = new();

        /// <summary>
        /// Dispatches by method name alone, so overloads share one answer; a method with no entry
        /// throws KeyNotFoundException.
        /// </summary>
        public void Intercept(IInvocation invocation) => invocation.ReturnValue = Of[invocation.Method.Name](invocation.Arguments);
    }

    private ContainerExtension Container(string mailBaseUrl = "http://127.0.0.1:1/mail")
    {
        // The launcher's settings, with the mail service at the given URL.
        IConfiguration shipped = new ConfigurationBuilder().SetBasePath(AppDomain.CurrentDomain.BaseDirectory).AddJsonFile("appsettings.json").Build();
        // The in-memory entry is added last, so it overrides any mail URL in the shipped
        // appsettings.json.
        IConfiguration configuration = new ConfigurationBuilder().AddConfiguration(shipped)
            .AddInMemoryCollection(new Dictionary<string, string> { ["Mail:GraphBaseUrl"] = mailBaseUrl }).Build();
        var packages = new Answers();
        ProdigiPackage[] installed =
        {
            new() { Name = "com.zaltaria.app.reader", Version = new Version(1, 2, 3) },
            new() { Name = "com.zaltaria.app.other", Version = new Version(1, 0) },
            new() { Name = "com.zaltaria.app.javaLauncher", Version = new Version(2, 0) }
        };
        // Answers with the fixed packages that pass the predicate given as the call's first
        // argument.
        packages.Of["GetProdigiPackages"] = a => installed.Where((Func<ProdigiPackage, bool>)a[0]).ToList();

        var container = new ContainerExtension();
        container.RegisterInstance(_events);
        container.RegisterInstance(configuration);
        // The licence and package clients are targetless proxies answering from the scripted
        // dictionaries.
        container.RegisterInstance(new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IProdigiLicenseAuthServiceClient>(_licence));
        container.RegisterInstance(new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IPackageManagerService>(packages));
        ProdigiCommonModule.RegisterEssentialTypes(container, true);
        ProdigiCommonWindowsModule.RegisterEssentialTypes(container, true);
        LauncherDatabaseModule.RegisterEssentialTypes(container, true);
        ProdigiCommonWindowsModule.RegisterTypes(container, true);
        LauncherServiceModule.RegisterTypes(container, true);
        return container;
    }

    [Fact]
    public async Task SupportInformationPutsTheReportAndTheLogsOnTheDesktop()
    {
        // Any support folder already in the output directory is removed, so the export starts from
        // nothing.
        string supportFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProdigiSupportFiles");
        if (Directory.Exists(supportFolder))
        {
            Directory.Delete(supportFolder, true);
        }
        File.WriteAllText(Path.Combine(_logs, "ProdigiOnlineLauncher.log"), "launcher log");
        string zipPath = Path.Combine(_desktop, "PRODIGI_NVDA_SUPPORT.zip");
        var service = Container().Resolve<ISettingsExportService>();

        // The licence service failing: no archive, and false.
        _licence.Of["GetCurrentSubscriptionAsync"] = _ => Task.FromException<LicenseDto?>(new InvalidOperationException("licence service down"));
        // A licence lookup that throws makes the export answer false and leave no archive.
        Assert.False(await service.SaveSupportInformationsToDesktopAsync());
        Assert.False(File.Exists(zipPath));

        _licence.Of["GetCurrentSubscriptionAsync"] = _ => Task.FromResult<LicenseDto?>(new LicenseDto { EntitlementId = "ent-7" });
        Assert.True(await service.SaveSupportInformationsToDesktopAsync());

        using ZipArchive zip = ZipFile.OpenRead(zipPath);
        // The launcher log from the redirected logs folder is copied into the archive unchanged.
        Assert.Equal("launcher log", new StreamReader(Assert.Single(zip.Entries, e => e.Name == "ProdigiOnlineLauncher.log").Open()).ReadToEnd());
        // The report's name carries an eight-digit date and a six-digit time.
        ZipArchiveEntry reportEntry = Assert.Single(zip.Entries, e => Regex.IsMatch(e.Name, @"^supportInfo_\d{8}_\d{6}\.txt$"));
        string report = new StreamReader(reportEntry.Open()).ReadToEnd();
        var machine = new Zaltaria.Prodigi.Common.Windows.Wrappers.Systems.OperatingSystemInformationController();
        // Expected order: machine lines, installed packages with versions, engine versions from
        // the database, voices, then the licence entitlement and the session's email.
        string[] sections =
        {
            $"OS: {machine.GetOperatingSystemInfo()}", $"CPU: {machine.GetCPUInfo()}", "RAM: ", "------",
            "com.zaltaria.app.reader: 1.2.3", "com.zaltaria.app.javaLauncher: 2.0",
            "Text-to-speech engine version 1.2", "Text recognition engine version 3.4", "-----", "English/5.6",
            "Entitlement: ent-7", "Email: user@example.com"
        };
        // Each section's line, in this order.
        string[] lines = report.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        // Each search starts after the previous match, so a section that appears too early fails
        // the order check.
        int line = -1;
        foreach (string section in sections)
        {
            line = Array.FindIndex(lines, line + 1, l => l.StartsWith(section, StringComparison.Ordinal));
            Assert.True(line >= 0, $"'{section}' missing or out of order in:\n{report}");
        }
        // RAM is printed in GB with one decimal and must not be zero.
        Assert.Matches(@"RAM: \d+\.\d GB\r?\n", report);
        Assert.DoesNotContain("RAM: 0.0 GB", report);
        // The package the predicate filters out never reaches the report.
        Assert.DoesNotContain("com.zaltaria.app.other", report);
    }

    [Fact]
    public async Task AnErrorEntryOfTheEventLogIsRecordedOnceAndLauncherEntriesOnlyOnADirectCheck()
    {
        // Published dialog flags, guarded by a lock because the event may be raised off the test's
        // thread.
        var dialogs = new List<bool>();
        var firstDialog = new TaskCompletionSource<bool>();
        _events.GetEvent<CrashLogsDialogEvent>().Subscribe(fromEvent => { lock (dialogs) dialogs.Add(fromEvent); firstDialog.TrySetResult(fromEvent); });
        // Both sources write to the Application log inside the redirected local event log.
        EventLog.CreateEventSource("Reader", "Application");
        EventLog.CreateEventSource("Launcher", "Application");
        var service = Container().Resolve<ICrashLogsService>();

        // A launcher error, an error from another source and a non-error entry.
        EventLog.WriteEntry("Launcher", "launcher crashed", EventLogEntryType.Error);
        EventLog.WriteEntry("Reader", "reader crashed", EventLogEntryType.Error);
        EventLog.WriteEntry("Reader", "reader started", EventLogEntryType.Information);

        // The reader's error entry must lead to a dialog event carrying true within 20 seconds.
        Assert.Same(firstDialog.Task, await Task.WhenAny(firstDialog.Task, Task.Delay(TimeSpan.FromSeconds(20))));
        Assert.True(firstDialog.Task.Result);
        // Leaves time for the archive to be written before the desktop is read.
        await Task.Delay(1500);
        // Only the reader's error was archived; the launcher's own error and the information entry
        // were not.
        string file = Assert.Single(Directory.GetFiles(_desktop, "* - *.zip"));
        Assert.Matches(@"^Reader - \d{4}-\d{2}-\d{2}-\d{2}\.\d{2}\.\d{2}\.zip$", Path.GetFileName(file));
        // The archive's content is the entry's message text.
        Assert.Equal("reader crashed", File.ReadAllText(file));

        // A direct check takes the launcher's own entry too, then finds nothing new.
        Assert.True(await service.CheckForCrashLogs());
        Assert.Single(Directory.GetFiles(_desktop, "Launcher - *.zip"));
        // Entries already recorded are not archived again, so the second direct check finds
        // nothing.
        Assert.False(await service.CheckForCrashLogs());
        Assert.Equal(2, Directory.GetFiles(_desktop, "* - *.zip").Length);
        using var db = new DataContext();
        // One crash record per application.
        Assert.Equal(new[] { "Launcher", "Reader" }, db.CrashLogs.Select(c => c.ApplicationName).OrderBy(n => n).ToArray());
        // The event-driven path published true and the first direct check published false.
        lock (dialogs) Assert.Equal(new[] { true, false }, dialogs);
    }

    [Fact]
    public async Task CrashLogsAreMailedWithTheReportAndTheArchiveThenLeaveTheDesktop()
    {
        // Two archives of one application, a .wer report and an unrelated file that must stay on
        // the desktop.
        File.WriteAllText(Path.Combine(_desktop, "Reader - 2024-03-03-14.05.09.zip"), "first crash");
        File.WriteAllText(Path.Combine(_desktop, "Reader - 2024-03-03-14.06.10.zip"), "second crash");
        File.WriteAllText(Path.Combine(_desktop, "reader.wer"), "report");
        File.WriteAllText(Path.Combine(_desktop, "notes.txt"), "not a crash log");
        // Both archives share the name before the first '.', so its application log is taken once.
        File.WriteAllText(Path.Combine(_logs, "Reader - 2024-03-03-14.log"), "reader log");
        string mail = Path.Combine(_root, "mail");
        // The free port is chosen first, so the server and the configured URL agree.
        int port = StandInServer.FreePort();
        using Process server = StandInServer.Start(port, $"--mail \"{mail}\"");
        // The server process is killed whatever the outcome.
        try
        {
            ContainerExtension container = Container($"http://127.0.0.1:{port}/mail");

            Assert.True(await container.Resolve<ICrashLogsService>().SendCrashLogsEmailAsync());

            string message = Assert.Single(Directory.GetDirectories(mail));
            JToken sent = JObject.Parse(File.ReadAllText(Path.Combine(message, "message.json"))).GetValue("message", StringComparison.OrdinalIgnoreCase);
            // The recipient must be the connector address from configuration.
            Assert.Equal(container.Resolve<IConfiguration>()["S2SConnectorEmailAddress"], (string)sent["toRecipients"][0]["emailAddress"]["address"]);
            string body = (string)sent["body"]["content"];
            var machine = container.Resolve<IOperatingSystemInformationController>();
            Assert.Contains(machine.GetOperatingSystemInfo().ToString(), body);
            // The body lists each voice as its name and version separated by a bar.
            Assert.Contains("English | 5.6", body);
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(message, "Prodigi Crash Logs.zip")))
            {
                // The attachment holds both crash archives, the shared application log once and
                // the .wer file.
                Assert.Equal(new[] { "Reader - 2024-03-03-14.05.09.zip", "Reader - 2024-03-03-14.06.10.zip", "Reader - 2024-03-03-14.log", "reader.wer" },
                    zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            }
            // The sent crash archives are removed, while the .wer file and the unrelated file
            // stay.
            Assert.Equal(new[] { "notes.txt", "reader.wer" }, Directory.GetFiles(_desktop).Select(Path.GetFileName).OrderBy(n => n));

            // Sent again with the folder and the .wer file still on the desktop.
            Assert.True(await container.Resolve<ICrashLogsService>().SendCrashLogsEmailAsync());
            // The second send adds a second message folder.
            Assert.Equal(2, Directory.GetDirectories(mail).Length);
        }
        finally
        {
            server.Kill();
        }
    }

    [Fact]
    public async Task WithTheMailServiceDownSendingAnswersFalseAndClearsTheDesktopArchive()
    {
        File.WriteAllText(Path.Combine(_desktop, "Reader - 2024-03-03-14.05.09.zip"), "crash");

        // With nothing listening on the chosen port, sending fails and answers false.
        Assert.False(await Container($"http://127.0.0.1:{StandInServer.FreePort()}/mail").Resolve<ICrashLogsService>().SendCrashLogsEmailAsync());

        // The desktop crash archive is removed even though the mail failed.
        Assert.Empty(Directory.GetFiles(_desktop));
    }
}
