/*
 * Drives the search results page by giving its view model a starting parameter and passing search
 * bar events on to it. SetParameter sets the view model's search mode and, for a request, runs the
 * search at once. It also gives the view model callbacks that focus, unfocus or reset the search
 * bar. In keyword mode, focus changes show or hide the navigation bar, and the _isSearching flag
 * makes the focus change that follows a search press skip that step once. A required initial focus
 * is held back until OnAppearing.
 */
using System;
using System.Linq;
using LanteRex.Model;
using LanteRex.Core.Models;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Response;
using LanteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanteRex.Views;

namespace LanteRex
{
    /// <summary>
    /// Search results view with ability to search by keyword, saved searches or specific index
    /// </summary>
    /// <example>
    /// Page can be initialised with SearchRequest instance, Cabinet or KeyIndexValue (selected index from the
    /// indexes page to views the documents that match the index value)
    /// </example>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchResultsPage : GenericBaseContentPage<SearchResultsViewModel>, IPreloadContentPage
    {
        /// <summary>
        /// Set by a search press, even one that is ignored while busy. The next OnFocusChanged call
        /// clears it and leaves the navigation bar as it is.
        /// </summary>
        private bool _isSearching;
        private bool _isSearchBoxFocus;
        /// <summary>
        /// Set for a cabinet when key indexes are not shown. OnAppearing then focuses the search
        /// bar once and clears the flag.
        /// </summary>
        private bool _isFocusRequired;

        public SearchResultsPage()
        {
            InitializeComponent();
        }

        public SearchResultsPage(SearchRequest request)
            : this()
        {
            SetParameter(request);
        }

        public SearchResultsPage(KeyIndexValue indexValue)
            : this()
        {
            SetParameter(indexValue);
        }

        public SearchResultsPage(Cabinet cabinet)
            : this()
        {
            SetParameter(cabinet);
        }

        /// <summary>
        /// Accepts a Cabinet, which starts a fresh keyword search, or a SearchRequest, which
        /// restores its mode and reruns the search from cache; a KeyIndexValue runs as the index
        /// value search request built for it. Any other value only wires the search bar callbacks.
        /// </summary>
        public void SetParameter(object param)
        {
            // Converting first lets the resulting request fall into the type tests below like any
            // other parameter.
            if (param is KeyIndexValue indexValue)
                param = Core.Helpers.SearchHelpers.GetIndexValueSearchRequest(
                    new PreferredIndexes { CabinetId = indexValue.FolderId, Index = indexValue.IndexNumber }, indexValue, string.Empty);

            if (param is Cabinet cabinet)
            {
                ViewModel.SelectedCabinet = cabinet;
                Title = cabinet.Name;
                ViewModel.IsKeywordSearch = true;
                ViewModel.IsIndexValueSearch = false;
                _isFocusRequired = !ViewModel.ShowKeyIndexes;
            }
            else if (param is SearchRequest request)
            {
                Title = request.Cabinet.Name;
                ViewModel.IsKeywordSearch = request.IsKeywordSearch;
                ViewModel.IsIndexValueSearch = request.IsIndexValueSearch;
                ViewModel.SearchRequest = request;
                ViewModel.SelectedIndexValue = request.IndexValue;
                ViewModel.IsGetFromCache = true;
                ViewModel.PerformSearchCommand.Execute(null);
            }

            // These callbacks are reassigned on every call, replacing earlier ones, and let the
            // view model drive the search bar without holding a reference to it.
            ViewModel.UnfocusTextBox = () => SearchBarBox.Unfocus();
            ViewModel.ResetView = () =>
            {
                SearchBarBox.Unfocus();
                SearchBarBox.Text = null;
                OnFocusChanged(false);
            };
            ViewModel.SearchBarFocusEvent = (bool focus) =>
            {
                if (focus)
                    SearchBarBox.Focus();
                else
                    SearchBarBox.Unfocus();
            };

        }

        private void SearchBar_OnSearchButtonPressed(object sender, EventArgs e)
        {
            _isSearching = true;

            if (ViewModel.IsBusy)  return;
            
            ViewModel?.SetRequestForKeywordSearch();
            ViewModel?.PerformSearchCommand.Execute(null);
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
	        // A null text unfocuses the bar and stores null again. An empty string clears the
	        // results in keyword mode but leaves them in other modes.
	        if (e.NewTextValue == null)
	        {
				SearchBarBox.Unfocus();
		        SearchBarBox.Text = null;
	        }
            else
            {
				if (e.NewTextValue == "" && ViewModel.IsKeywordSearch)
					ViewModel.ClearSearch();
            }
        }

        private void CancelButton_OnClicked(object sender, EventArgs e)
        {
            if (ViewModel.IsKeywordSearch)
            {
	            SearchBarBox.Unfocus();
	            SearchBarBox.Text = null;
                ViewModel.ClearSearch();
                OnFocusChanged(false);
            }
            else
            {
                SearchBarBox.Unfocus();

                // Evaluated before the text is cleared. Example: text "abc" gives true, and empty
                // text with keyword "x" gives true. Only empty text that matches the request
                // keyword, compared ignoring case, gives false.
                var doSearch = (!string.IsNullOrEmpty(SearchBarBox.Text) || !ViewModel.SearchRequest.Keyword.Equals(SearchBarBox.Text, StringComparison.InvariantCultureIgnoreCase));
                SearchBarBox.Text = string.Empty; 
                OnFocusChanged(false);

                // The new search goes through the search button handler, so it also sets
                // _isSearching and respects the busy check.
                if (doSearch) this.SearchBar_OnSearchButtonPressed(null, null);
            }
        }

        private void OnFocusChanged(bool isFocused)
        {
	        //this section is not applicable for saved searches and search by index.
			if (_isSearching || !this.ViewModel.IsKeywordSearch) 
            {
                _isSearching = false;
                return;
            }

            // Example: when focused, the bar and back button are hidden. When unfocused, they are
            // shown only if no results are displayed, and stay hidden if results are shown.
            var displayBackButton = !isFocused;

            if (displayBackButton)
                displayBackButton = !this.ViewModel.ShowSearchResults;

            NavigationPage.SetHasNavigationBar (this, displayBackButton);
            NavigationPage.SetHasBackButton (this, displayBackButton);

            this.ViewModel.OnSearchBarFocusChanged (isFocused);

            _isSearching = false;
        }

        private void SearchBar_OnFocused(object sender, FocusEventArgs e)
        {
			OnFocusChanged(true);
        }

        private void SearchBar_OnUnfocused(object sender, FocusEventArgs e)
        {
            OnFocusChanged(false);
        }

        protected override void OnAppearing()
        {
	        base.OnAppearing();
	        // Done here so the bar gets focus once the page appears, not when the parameter is
	        // set.
	        if (_isFocusRequired)
	        {
		        SearchBarBox.Focus();
		        _isFocusRequired = false;
	        }
        }
    }
}
