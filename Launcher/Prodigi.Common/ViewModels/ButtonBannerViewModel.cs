using System;
using System.Reactive.Subjects;
using Prism.Commands;
using ReactiveUI;
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.ViewModels
{
    /// <summary>
    /// The button banner (one shared instance): shows the selected picker's value and passes its
    /// decrease/increase buttons on to whoever listens to <see cref="ControlActions"/>.
    /// </summary>
    public sealed class ButtonBannerViewModel : ReactiveObject
    {
        private readonly Subject<ControlAction> _controlActions = new();
        private int? _bannerValue;

        public ButtonBannerViewModel()
        {
            DecreaseCommand = new DelegateCommand(() => _controlActions.OnNext(ControlAction.Decrease));
            IncreaseCommand = new DelegateCommand(() => _controlActions.OnNext(ControlAction.Increase));
        }

        /// <summary>Null hides the banner.</summary>
        public int? BannerValue
        {
            get => _bannerValue;
            set
            {
                this.RaiseAndSetIfChanged(ref _bannerValue, value);
                this.RaisePropertyChanged(nameof(IsBannerVisible));
            }
        }

        public bool IsBannerVisible => _bannerValue.HasValue;

        public DelegateCommand DecreaseCommand { get; }

        public DelegateCommand IncreaseCommand { get; }

        public IObservable<ControlAction> ControlActions => _controlActions;
    }
}
