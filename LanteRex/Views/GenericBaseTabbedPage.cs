/*
 * Base for tabbed pages that bind a fresh view model of type T from the MvvmLight container and
 * relay appearing, disappearing and unloading to it when it derives from BaseViewModel. The tab
 * set can be supplied through the ChildrenList bindable property, which rebuilds Children whenever
 * a new list is assigned. Switching tabs refreshes the page title from the selected child and
 * scrolls a RecentsPage back to its top. Modal dismissal through Cancel works as on the content
 * page base, guarded by Popped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using LanteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;
using TabbedPage = Xamarin.Forms.TabbedPage;

namespace LanteRex.Views
{
    /// <summary>
    /// A base tabbed page which sets the binding context 
    /// of this page to a view model of type T resolved from the IoC container.
    /// </summary>
    public class GenericBaseTabbedPage<T> : TabbedPage
    {
        /// <summary>
        /// Unlike the content page base, this casts the binding context as it is, without falling
        /// back to a stored view model.
        /// </summary>
        public T ViewModel { get { return (T)BindingContext; } }
        protected bool Popped;

        public GenericBaseTabbedPage()
        {
            var vm = SimpleIoc.Default.GetInstanceWithoutCaching<T>();

            (On<Android>()).SetToolbarPlacement(ToolbarPlacement.Bottom);
            (On<Android>()).SetBarSelectedItemColor(Color.FromRgb(126, 73, 231));

            if (vm != null)
            {
                this.BindingContext = vm;
            }
            CurrentPageChanged += (sender, e) =>
            {
                UpdateTabTitle();

                if (CurrentPage is RecentsPage rp)
                {
                    rp.ScrollToTop();
                }
            };
        }

        void UpdateTabTitle()
        {
            var isTasksTab = CurrentPage is TasksPage;
            // The Tasks tab shows a fixed title; any other tab lends its own Title to the tabbed
            // page.
            Title = isTasksTab ? "My Tasks" : CurrentPage.Title;
        }

        /// <summary>
        /// The default list object is created once for the property. UpdateList runs only when a
        /// different value is assigned, so adding pages to the existing list does not change the
        /// tabs.
        /// </summary>
        public static BindableProperty ChildrenListProperty = BindableProperty.CreateAttached(
            "ChildrenList", typeof(IList<Page>), typeof(GenericBaseTabbedPage<T>), new List<Page>(), BindingMode.OneWay,
            propertyChanged: UpdateList);

        public IList<Page> ChildrenList
        {
            set => SetValue(ChildrenListProperty, value);
            get => (IList<Page>)GetValue(ChildrenListProperty);
        }
        static void UpdateList(BindableObject bindable, object oldValue, object newValue)
        {
            // Values that are not a list of pages, including null, leave the current tabs
            // untouched.
            if (!(newValue is IList<Page> associatedList))
            {
                return;
            }
            if (bindable is GenericBaseTabbedPage<T> tabbedPage)
            {
                // Clearing first makes the new list the complete tab set, in its own order.
                tabbedPage.Children.Clear();
                foreach (var page in associatedList)
                {
                    tabbedPage.Children.Add(page);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (this.ViewModel != null && this.ViewModel is BaseViewModel)
            {
                (this.ViewModel as BaseViewModel)?.OnAppearing();
            }
            // Called on each appearance because otherwise the title is only refreshed when the
            // selected tab changes.
            UpdateTabTitle();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (this.ViewModel != null && this.ViewModel is BaseViewModel)
            {
                (this.ViewModel as BaseViewModel).OnDisappearing();
            }
        }
        protected override bool OnBackButtonPressed()
        {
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
            if (Popped) return null;
            Popped = true;
            var result = await this.Navigation.PopModalAsync().ConfigureAwait(false);
            Unloaded();
            return result;
        }


    }
}
