/*
 * Drives the launcher's start from its main window. The activation command starts the gRPC host
 * and creates the crash-log service. It then either authorizes at once or first shows the licence
 * agreement and waits for its accepted event. Authorization tries the licence client, then the
 * trial, and publishes the result to the other applications. Then, on the UI thread, it either
 * unlocks hot keys and navigates to the menu and banner, or shows a spoken message that does not
 * expire. Hot keys stay blocked from Init until authorization succeeds.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Threading;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using ReactiveUI;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Events;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Prism;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;

namespace Zaltaria.Prodigi.Launcher.ViewModels
{
    /// <summary>
    /// The launcher's main window: shows the logo, and once the window is loaded starts the gRPC
    /// host, asks for the licence agreement if it was not accepted, authorizes the launcher
    /// (licence, else trial) and then shows the settings menu.
    /// </summary>
    public abstract class LauncherBaseMainWindowViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Default time a status toast stays on screen; the not-authorized message uses
        /// TimeSpan.MaxValue instead.
        /// </summary>
        private static readonly TimeSpan StatusMessageDuration = TimeSpan.FromSeconds(4);

        protected readonly IRegionManager _regionManager;
        protected readonly IConfiguration _configuration;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly ISettingsHelper _settingsHelper;
        protected readonly IAppInitializationService _appInitializationService;
        protected readonly IProdigiTtsServiceClient _prodigiTtsServiceClient;
        protected readonly IProdigiHotKeyService _prodigiHotKeyService;
        protected readonly IPackageManagerService _packageManager;
        protected readonly ProdigiFocusDispatcher _prodigiFocusDispatcher;

        /// <summary>
        /// Set only while the agreement screen is waiting for acceptance, so OnLicenseAccepted can
        /// remove its own subscription.
        /// </summary>
        private SubscriptionToken? _licenseAcceptedToken;
        private string _logo = string.Empty;
        private bool _isLogoVisible = true;

        protected LauncherBaseMainWindowViewModel(IRegionManager regionManager,
            IConfiguration configuration,
            IEventAggregator eventAggregator,
            ISettingsHelper settingsHelper,
            IAppInitializationService appInitializationService,
            IProdigiTtsServiceClient prodigiTtsServiceClient,
            IProdigiHotKeyService prodigiHotKeyService,
            IPackageManagerService packageManager,
            ProdigiFocusDispatcher prodigiFocusDispatcher)
        {
            _regionManager = regionManager;
            _configuration = configuration;
            _eventAggregator = eventAggregator;
            _settingsHelper = settingsHelper;
            _appInitializationService = appInitializationService;
            _prodigiTtsServiceClient = prodigiTtsServiceClient;
            _prodigiHotKeyService = prodigiHotKeyService;
            _packageManager = packageManager;
            _prodigiFocusDispatcher = prodigiFocusDispatcher;
            // The command runs OnWindowActivated, which subclasses override to register their
            // types before calling the base.
            ActivatedCommand = ReactiveCommand.Create(OnWindowActivated);
        }

        public ReactiveCommand<Unit, Unit> ActivatedCommand { get; }

        public IFocusableViewEventListener? EventListener { get; set; }

        public string Logo
        {
            get => _logo;
            set => this.RaiseAndSetIfChanged(ref _logo, value);
        }

        public bool IsLogoVisible
        {
            get => _isLogoVisible;
            set => this.RaiseAndSetIfChanged(ref _isLogoVisible, value);
        }

        /// <summary>
        /// Read from the hot key service on every access, so it reflects the changes made by Init
        /// and OnAuthorizationCompleted when the property is read again.
        /// </summary>
        public bool AllowHotKeyExecution => _prodigiHotKeyService.IsHotKeyExecutionAllowed;

        public bool PreventHotKeyExecution => !AllowHotKeyExecution;

        /// <summary>
        /// Called when the window gets this view model: hot keys wait for the start to end.
        /// </summary>
        public void Init()
        {
            _prodigiHotKeyService.IsHotKeyExecutionAllowed = false;
        }

        /// <summary>
        /// Runs the start; subclasses register the rest of the types first.
        /// </summary>
        protected virtual void OnWindowActivated()
        {
            // Fire-and-forget: the command returns at once and the start continues in the
            // background.
            _ = StartAsync();
        }

        private async Task StartAsync()
        {
            try
            {
                // A failed host start is only logged, and the launcher still goes on to the
                // licence checks.
                await ContainerLocator.Current.Resolve<IGrpcStarterService>().Start();
            }
            catch (Exception ex)
            {
                NLogger.Error("The gRPC host could not start", ex, ApplicationLogCategories.Service);
            }
            // Created now so that it listens for crash logs from the start.
            ContainerLocator.Current.Resolve<ICrashLogsService>();

            // An agreement accepted on an earlier run skips the agreement screen entirely.
            if (_appInitializationService.IsLicenseAccepted())
            {
                await AuthorizeAsync();
                return;
            }

            // Subscribed before navigating, so the accept published by the agreement view model is
            // not missed. It is delivered on the UI thread because the handler changes views and
            // regions.
            _licenseAcceptedToken = _eventAggregator.GetEvent<LicenseAgreementAcceptedEvent>().Subscribe(OnLicenseAccepted, ThreadOption.UIThread);
            IsLogoVisible = false;
            _regionManager.RequestNavigate(Regions.MAIN_REGION, "LicenseAgreementView");
        }

        private void OnLicenseAccepted()
        {
            // Unsubscribed first, so a later accept event cannot start a second authorization.
            _eventAggregator.GetEvent<LicenseAgreementAcceptedEvent>().Unsubscribe(_licenseAcceptedToken);
            IsLogoVisible = true;
            // ToList copies the view list, so removing views does not change the sequence being
            // enumerated. Clearing the region leaves only the logo while authorization runs.
            IRegion mainRegion = _regionManager.Regions[Regions.MAIN_REGION];
            foreach (object view in mainRegion.Views.ToList())
            {
                mainRegion.Remove(view);
            }
            _ = AuthorizeAsync();
        }

        /// <summary>
        /// Authorizes with the licence first, then with the trial; the outcome is published to
        /// the other applications, and an authorized launcher shows its menu.
        /// </summary>
        private async Task AuthorizeAsync()
        {
            // Stays false if any step throws, so a failure is published and shown as not
            // authorized.
            bool isAuthorized = false;
            try
            {
                var authClient = ContainerLocator.Current.Resolve<ILauncherAuthClient>();
                // Must run before AuthorizeAsync. When the licence service does not answer it
                // throws, and the flow ends in the catch with isAuthorized false.
                await authClient.FinalizeInitAsync();
                // The callback lets the licence client show, and optionally speak, status messages
                // with the default duration while it authorizes.
                LicenseAuthorizationResponse response = await authClient.AuthorizeAsync(ShowStatusMessageAsync);
                if (!response.IsValid)
                {
                    // Only an invalid licence falls back to the trial, and the trial's answer
                    // replaces the licence's answer.
                    response = await ContainerLocator.Current.Resolve<ITrialService>().IsAuthorizedAsync();
                }
                isAuthorized = response.IsValid;
            }
            catch (Exception ex)
            {
                NLogger.Error("The launcher could not be authorized", ex, ApplicationLogCategories.Service);
            }

            // Published after the try/catch whatever the outcome, including after an exception, so
            // the other applications learn the result either way.
            _eventAggregator.GetEvent<IsLauncherAuthorizedEvent>().PublishCrossApplicationEvent(isAuthorized);
            // Marshalled to the UI thread because the code after the awaits may run on another
            // thread, and the handler changes bound properties and navigates.
            await Dispatcher.UIThread.InvokeAsync(() => OnAuthorizationCompleted(isAuthorized));
        }

        private void OnAuthorizationCompleted(bool isAuthorized)
        {
            // When not authorized, the message stays on screen indefinitely and is spoken, hot
            // keys remain blocked, and the menu is not shown.
            if (!isAuthorized)
            {
                _ = ShowStatusMessageAsync(Zaltaria.Resources.Common.launcher_not_authorized, true, TimeSpan.MaxValue);
                return;
            }

            // Hot keys are only allowed here, after a valid licence or trial answer.
            _prodigiHotKeyService.IsHotKeyExecutionAllowed = true;
            IsLogoVisible = false;
            // The menu and the banner load into separate regions; MenuSettingsViewModel connects
            // itself to the banner's control actions.
            _regionManager.RequestNavigate(Regions.MAIN_REGION, "MenuSettingsView");
            _regionManager.RequestNavigate(Regions.BANNER_REGION, "ButtonBannerView");
        }

        private Task ShowStatusMessageAsync(ReadableString message, bool speak) => ShowStatusMessageAsync(message, speak, StatusMessageDuration);

        /// <summary>
        /// The toast is awaited on the UI thread before speaking, so speech starts once the display
        /// form is on screen; speech uses the spoken form.
        /// </summary>
        private async Task ShowStatusMessageAsync(ReadableString message, bool speak, TimeSpan duration)
        {
            await Dispatcher.UIThread.InvokeAsync(() => GlobalToastOverlayViewModel.Instance.Show(message.DisplayString, duration));
            if (speak)
            {
                await _prodigiTtsServiceClient.SpeakAsync(message.SpokenString);
            }
        }

        /// <summary>
        /// Disposes the global toast overlay instance, which the menu view model also uses to show
        /// its messages.
        /// </summary>
        public virtual void Dispose()
        {
            GlobalToastOverlayViewModel.Instance.Dispose();
        }
    }
}
