/*
 * Base for content pages that each get a fresh view model of type T from the MvvmLight container
 * and pass page lifecycle events on to it when it derives from BaseViewModel. Appearing and
 * disappearing are relayed directly. Unloading is signalled on a hardware back press, or after a
 * modal pop started through the Cancel toolbar item. PortraitPages adds orientation messages on
 * top of the same lifecycle.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;
using LanteRex.ViewModels;

namespace LanteRex.Views
{
    /// <summary>
    /// A base content page which sets the binding context 
    /// of this page to a view model of type T resolved from the IoC container.
    /// </summary>
    public class GenericBaseContentPage<T> : ContentPage
    {
        /// <summary>
        /// Puts the constructor's view model back if the binding context was replaced by something
        /// that is not a T, so callers get the page's own instance.
        /// </summary>
        public T ViewModel 
        {   get { 
                if (!(this.BindingContext is T)) BindingContext = _vm;
                return (T)BindingContext; 
            }
        }

        private T _vm = default(T);

        /// <summary>
        /// Set by PopModalAsync so that only the first pop request dismisses this page.
        /// </summary>
        protected bool Popped;

        public GenericBaseContentPage()
        {
            // GetInstanceWithoutCaching builds a new view model for each page instead of sharing
            // the container's cached one.
            var vm = SimpleIoc.Default.GetInstanceWithoutCaching<T>();
            if (vm != null)
            {
                this.BindingContext = vm;
            }
            _vm = vm;
            this.On<iOS>().SetUseSafeArea(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (this.ViewModel != null && this.ViewModel is BaseViewModel)
            {
                (this.ViewModel as BaseViewModel).OnAppearing();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (this.ViewModel != null && this.ViewModel is BaseViewModel)
            {
                (this.ViewModel as BaseViewModel)?.OnDisappearing();
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // A page whose view model is a ConnectViewModel consumes the back press: returning
            // true stops the navigation, and Unloaded is not raised.
            if (this.ViewModel != null && this.ViewModel is ConnectViewModel)
            {
                return true;
            }
            Unloaded();
            return base.OnBackButtonPressed();
        }

        public virtual void Unloaded()
        {
            if (this.ViewModel != null && this.ViewModel is BaseViewModel)
            {
                (this.ViewModel as BaseViewModel).OnUnloaded();
            }
        }

        protected void AddCancelBtn()
        {
            //Add cancel button item if a modal page
            IList<ToolbarItem> toolbarItems = this.ToolbarItems;
            ToolbarItem tbi = new ToolbarItem();
            tbi.Text = "Cancel";
            tbi.Command = new Command(async (o) =>
            {
                await PopModalAsync();
            });
            toolbarItems.Add(tbi);
        }

        protected async Task<Page> PopModalAsync()
        {
            // Repeated taps on Cancel return null here instead of popping a second modal page off
            // the stack.
            if (Popped) return null;
            Popped = true;
            var result = await this.Navigation.PopModalAsync().ConfigureAwait(false);
            Unloaded();
            return result;
        }
    }


    #region Portrait Pages
    public class PortraitPages<T> : GenericBaseContentPage<T>
    {

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Sent after the base lifecycle call, with this page as sender; allowAll is sent on
            // disappearing as its counterpart.
            MessagingCenter.Send(this, "allowPortraitOnly");

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(this, "allowAll");

        }
    }
    #endregion
}
