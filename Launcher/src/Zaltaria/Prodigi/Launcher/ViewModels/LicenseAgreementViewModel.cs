using System;
using System.Reactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Prism.Events;
using Prism.Regions;
using ReactiveUI;
using Zaltaria.Prodigi.Common.Windows.Utils.Controls;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Events;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.Launcher.ViewModels
{
    /// <summary>
    /// The licence agreement screen: the agreement in an embedded web view, with accept and
    /// decline. Accept is enabled once the page reports its box is checked; accepting saves it,
    /// makes the desktop shortcut once and lets the start go on; declining saves it and quits.
    /// The view hands in the callbacks (Display/Focus/anchor) that act on its controls.
    /// </summary>
    public abstract class LicenseAgreementViewModel : ReactiveObject, INavigationAware
    {
        protected readonly IEventAggregator _eventAggregator;
        protected readonly ISoundPlayer _soundPlayer;
        protected readonly IRegionManager _regionManager;
        protected readonly IProdigiTtsServiceClient _prodigiTtsServiceClient;
        protected readonly ILocalApplicationData _localApplicationData;
        protected readonly IAppInitializationService _appInitializationService;

        private MicrosoftWebView? _embeddedWebView;
        private bool _isAcceptEnabled;

        protected LicenseAgreementViewModel(
            IEventAggregator eventAggregator,
            ISoundPlayer soundPlayer,
            IRegionManager regionManager,
            IProdigiTtsServiceClient prodigiTtsServiceClient,
            ILocalApplicationData localApplicationData,
            IAppInitializationService appInitializationService)
        {
            _eventAggregator = eventAggregator;
            _soundPlayer = soundPlayer;
            _regionManager = regionManager;
            _prodigiTtsServiceClient = prodigiTtsServiceClient;
            _localApplicationData = localApplicationData;
            _appInitializationService = appInitializationService;

            EnableAcceptButton = () => IsAcceptEnabled = true;
            AcceptCommand = ReactiveCommand.Create(Accept, this.WhenAnyValue(x => x.IsAcceptEnabled));
            DeclineCommand = ReactiveCommand.Create(Decline);
        }

        public ReactiveCommand<Unit, Unit> AcceptCommand { get; }

        public ReactiveCommand<Unit, Unit> DeclineCommand { get; }

        public MicrosoftWebView? EmbeddedWebView
        {
            get => _embeddedWebView;
            set => this.RaiseAndSetIfChanged(ref _embeddedWebView, value);
        }

        public bool IsAcceptEnabled
        {
            get => _isAcceptEnabled;
            private set => this.RaiseAndSetIfChanged(ref _isAcceptEnabled, value);
        }

        /// <summary>The control the web view's overlay is placed over.</summary>
        public Func<Control?>? OverlayPositionAnchor { get; set; }

        /// <summary>Puts the new EmbeddedWebView into the view.</summary>
        public Action? DisplayNativeControl { get; set; }

        public Action? EnableAcceptButton { get; set; }

        /// <summary>The focus leaves the page forwards, to the buttons.</summary>
        public Action? FocusNext { get; set; }

        /// <summary>The focus leaves the page backwards, to the buttons.</summary>
        public Action? FocusPrevious { get; set; }

        /// <summary>The page took the focus.</summary>
        public Action? FocusWebView { get; set; }

        public abstract void OnNavigatedTo(NavigationContext navigationContext);

        public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>The next navigation shows a new page, whose box must be checked again.</summary>
        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            IsAcceptEnabled = false;
        }

        private void Accept()
        {
            _appInitializationService.SaveLicenseAgreementValue(true);
            if (!_appInitializationService.IsShortcutCreated())
            {
                _appInitializationService.CreateShortcut();
            }

            _eventAggregator.GetEvent<LicenseAgreementAcceptedEvent>().Publish();
        }

        private void Decline()
        {
            _appInitializationService.SaveLicenseAgreementValue(false);
            (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
        }
    }
}
