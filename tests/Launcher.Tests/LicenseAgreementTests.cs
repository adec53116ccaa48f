/*
 * Exercises the stored licence acceptance and the agreement screen's view model over a fresh
 * temporary folder. Each test builds new LicenseShortcutService objects over the same TempData, so
 * what one instance writes to the agreement file is what the next reads back, as on a later start.
 * The view-model test drives the screen by calling the embedded web view's non-public message
 * handler with an arguments object built over a targetless dynamic proxy. It then checks the
 * accept command's enabled state, the published accepted event and the stored value.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Castle.DynamicProxy;
using Microsoft.Web.WebView2.Core;
using Prism.Events;
using Prism.Regions;
using Xunit;
using Zaltaria.Prodigi.Common.Windows.Utils.Controls;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;
using Zaltaria.Prodigi.Launcher.Windows.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Events;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

/// <summary>
/// The licence agreement: its stored acceptance (LicenseShortcutService on a temporary data
/// folder) and the screen's view model, fed web messages as the web view hands them over.
/// </summary>
public sealed class LicenseAgreementTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own uniquely named folder,
    /// which Dispose deletes.
    /// </summary>
    private readonly TempData _data = new();

    /// <summary>
    /// The file the service reads and writes; tests also write it directly to stage an earlier
    /// stored state.
    /// </summary>
    private string AgreementFile => Path.Combine(_data.Folder, FileNames.LicenseAgreement);

    public void Dispose() => Directory.Delete(_data.Folder, true);

    [Fact]
    public void AcceptanceIsStoredWithTheEulaVersionAndReadOnTheNextStart()
    {
        // With nothing stored yet, a fresh folder reads as not accepted.
        Assert.False(new LicenseShortcutService(_data).IsLicenseAccepted());

        // Writing and reading through separate service instances shows that acceptance lives in
        // the file, not in memory.
        new LicenseShortcutService(_data).SaveLicenseAgreementValue(true);

        Assert.True(new LicenseShortcutService(_data).IsLicenseAccepted());
        // The stored JSON carries the EULA version string, which the next test shows must match
        // for acceptance to hold.
        Assert.Contains("\"1.0\"", File.ReadAllText(AgreementFile));
    }

    /// <summary>
    /// The first file is accepted under another version and the second is cut-off JSON; both must
    /// read as not accepted instead of throwing.
    /// </summary>
    [Theory]
    [InlineData("{ \"IsLicenseAccepted\": true, \"EulaVersion\": \"0.9\" }")]
    [InlineData("{ \"IsLicenseAccepted\": true, \"EulaVersion\": ")]
    public void AnotherEulaVersionOrABrokenFileIsNotAccepted(string content)
    {
        File.WriteAllText(AgreementFile, content);

        Assert.False(new LicenseShortcutService(_data).IsLicenseAccepted());
    }

    [Fact]
    public void AcceptIsEnabledOnlyByThePageAndThenSavesAndLetsTheStartGoOn()
    {
        var events = new EventAggregator();
        int accepted = 0;
        events.GetEvent<LicenseAgreementAcceptedEvent>().Subscribe(() => accepted++);
        var service = new LicenseShortcutService(_data);
        // Only the event aggregator, the data folder and the service are used here; the other
        // three dependencies are passed as null.
        var viewModel = new WindowLicenseAgreementViewModel(events, null, null, null, _data, service);
        // The view is navigated to before any page message is posted.
        viewModel.OnNavigatedTo(new NavigationContext(null, new Uri("LicenseAgreementView", UriKind.Relative)));

        // A message other than EnableAccept leaves the accept command disabled.
        PostWebMessage(viewModel.EmbeddedWebView, "\"FocusNext\"");
        Assert.False(((ICommand)viewModel.AcceptCommand).CanExecute(null));

        // String messages keep their JSON quotes, as a page posting a plain string delivers them.
        PostWebMessage(viewModel.EmbeddedWebView, "\"EnableAccept\"");
        Assert.True(((ICommand)viewModel.AcceptCommand).CanExecute(null));

        ((ICommand)viewModel.AcceptCommand).Execute(null);
        // Executing accept publishes LicenseAgreementAcceptedEvent exactly once and stores
        // acceptance through the same service.
        Assert.Equal(1, accepted);
        Assert.True(service.IsLicenseAccepted());
    }

    [Fact]
    public void DeclineIsStoredAndKeepsTheShortcutFlag()
    {
        // An accepted file at the current version with the shortcut flag set, so declining must
        // clear acceptance but keep the flag.
        File.WriteAllText(AgreementFile, "{ \"IsLicenseAccepted\": true, \"EulaVersion\": \"1.0\", \"IsShortcutCreated\": true }");
        var events = new EventAggregator();
        int accepted = 0;
        events.GetEvent<LicenseAgreementAcceptedEvent>().Subscribe(() => accepted++);
        var service = new LicenseShortcutService(_data);
        var viewModel = new WindowLicenseAgreementViewModel(events, null, null, null, _data, service);

        ((ICommand)viewModel.DeclineCommand).Execute(null);

        Assert.False(service.IsLicenseAccepted());
        Assert.True(service.IsShortcutCreated());
        // Declining publishes no accepted event.
        Assert.Equal(0, accepted);
    }

    /// <summary>Raises the web view's message event with the JSON a page's postMessage gives.</summary>
    private static void PostWebMessage(MicrosoftWebView webView, string json)
    {
        // The browser's own arguments object, answering the message's JSON.
        Type raw = typeof(CoreWebView2).Assembly.GetType("Microsoft.Web.WebView2.Core.Raw.ICoreWebView2WebMessageReceivedEventArgs");
        // With no target, every call on the raw interface, whatever the method, is answered by
        // Answer.
        object native = new ProxyGenerator().CreateInterfaceProxyWithoutTarget(raw, new Answer(json));
        // The wrapper type has no public constructor taking the raw interface, so the non-public
        // one is invoked by reflection.
        var args = (CoreWebView2WebMessageReceivedEventArgs)Activator.CreateInstance(typeof(CoreWebView2WebMessageReceivedEventArgs),
            BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { native }, null);
        // Reads the delegate held in the control's non-public OnWebMessageReceived field and calls
        // it with the control as sender.
        var handler = (EventHandler<CoreWebView2WebMessageReceivedEventArgs>)typeof(MicrosoftWebView)
            .GetField(nameof(MicrosoftWebView.OnWebMessageReceived), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(webView);
        handler(webView, args);
    }

    private sealed class Answer : IInterceptor
    {
        private readonly string _json;

        public Answer(string json) => _json = json;

        /// <summary>
        /// Ignores which member was called, so any string-returning member answers the same JSON.
        /// </summary>
        public void Intercept(IInvocation invocation) => invocation.ReturnValue = _json;
    }

    private sealed class TempData : ILocalApplicationData
    {
        /// <summary>
        /// A GUID in the name keeps separate test instances from sharing a folder.
        /// </summary>
        public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"prodigi-licence-{Guid.NewGuid():N}")).FullName;

        /// <summary>
        /// Every folder type maps to the same directory, and the create and delete operations do
        /// nothing.
        /// </summary>
        public string GetFolderPath(FolderType folderType) => Folder;
        public Task CreateFolderAsync(string folderName, FolderType folderType) => Task.CompletedTask;
        public Task CreateFileAsync(string content, string fileName, FolderType folderType) => Task.CompletedTask;
        public Task DeleteItemAsync(string itemName, FolderType folderType) => Task.CompletedTask;
    }
}
