/*
 * A common base for view models. It tracks visibility through OnAppearing and OnDisappearing and
 * supplies a default spinner text. IsBusy is a virtual auto-property that raises no notification,
 * so subclasses that bind to it override it with a notifying setter.
 */
using GalaSoft.MvvmLight;
using LanteRex.Core.Models;

namespace LanteRex.ViewModels
{
    public class BaseViewModel : ViewModelBase
    {
        private bool _noInternetAccess;
        private string _spinnerText;

        public bool IsVisible { get; set; }

        public virtual bool IsBusy { get; set; }

        public virtual string SpinnerText
        {
            get
            {
                // A null, empty or whitespace value is replaced by "Loading..." and stored on
                // read. Setting an empty string therefore shows the default on the next read.
                if (string.IsNullOrWhiteSpace(this._spinnerText))
                {
                    this._spinnerText = "Loading...";
                }
                return this._spinnerText;
            }
            set
            {
                this._spinnerText = value;
                this.RaisePropertyChanged(() => SpinnerText);
            }
        }

        public virtual bool NoInternetAccess
        {
            get => this._noInternetAccess;
            set
            {
                this._noInternetAccess = value;
                this.RaisePropertyChanged(() => this.NoInternetAccess);
            }
        }

        public virtual void OnAppearing()
        {
            this.IsVisible = true;
        }

        public virtual void OnDisappearing()
        {
            this.IsVisible = false;
        }

        /// <summary>
        /// An empty hook that subclasses may override.
        /// </summary>
        public virtual void OnUnloaded()
        {
        }
    }
}
