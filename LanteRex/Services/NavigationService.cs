using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Views;
using LanteRex.Model;
using Xamarin.Forms;

namespace LanteRex.Services
{
    /// <summary>
    /// MvvmLight navigation over Xamarin.Forms: each key opens its page type, built with the
    /// constructor that takes the navigation argument. The connect page (without an argument) and
    /// the tabs page become the app's root; pages named "Modal" open modally.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();

        private static INavigation Navigation => Application.Current.MainPage.Navigation;

        public string CurrentPageKey
        {
            get
            {
                var page = Navigation.ModalStack.LastOrDefault() ?? Navigation.NavigationStack.LastOrDefault();
                var type = (page as NavigationPage)?.CurrentPage.GetType() ?? page?.GetType();
                return _pages.FirstOrDefault(p => p.Value == type).Key;
            }
        }

        public void Configure(string pageKey, Type pageType) => _pages[pageKey] = pageType;

        public void GoBack()
        {
            if (Navigation.ModalStack.Any())
                Navigation.PopModalAsync();
            else
                Navigation.PopAsync();
        }

        public void NavigateTo(string pageKey) => NavigateTo(pageKey, null);

        public void NavigateTo(string pageKey, object parameter)
        {
            var type = _pages[pageKey];
            var page = (Page)(parameter == null ? Activator.CreateInstance(type) : Activator.CreateInstance(type, parameter));

            if (Application.Current.MainPage == null || pageKey == ViewModelLocator.TabsPageKey ||
                (pageKey == ViewModelLocator.ConnectPageKey && parameter == null))
                Application.Current.MainPage = new NavigationPage(page);
            else if (type.Name.Contains("Modal"))
                Navigation.PushModalAsync(new NavigationPage(page));
            else
                Navigation.PushAsync(page);
        }
    }
}
