/*
 * Lets the user choose indexes for a cabinet preference: a single index for the file-name or
 * group-search-by preference, or any number of key indexes. Setting CurrentPreference loads the
 * cabinet's folder indexes and saved key indexes and marks which are selected. Taps go through
 * PreferenceSelectedCommand, which either swaps the single preferred index or toggles an entry in
 * KeyIndexes. Each change is written to the cache on a background task, and _cacheLock keeps those
 * writes from overlapping with edits to KeyIndexes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;

// ReSharper disable once CheckNamespace
namespace LanteRex.ViewModels
{
    public class SelectIndexesViewModel : BaseViewModel
    {
        private readonly IPlatformService _platformService;
        private readonly ILanteRexService _lanteRexService;

        private readonly INotificationService _notificationService;

        private string _name;
        private string _selectIndexText;
        private ObservableCollection<CabinetIndexViewModel> _cabinetIndexes;
        private CabinetIndexViewModel _preferredIndexViewModel;
        private PreferredIndexes _currentPreference;
        private List<CabinetIndexViewModel> _keyIndexes;
        // Held while KeyIndexes changes and while a background cache write reads it and saves.
        private readonly object _cacheLock = new object();

        public Action<bool> CanMultiSelected;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public ObservableCollection<CabinetIndexViewModel> CabinetIndexes
        {
            get => _cabinetIndexes ?? (_cabinetIndexes = new ObservableCollection<CabinetIndexViewModel>());
            set
            {
                _cabinetIndexes = value;
                RaisePropertyChanged(() => CabinetIndexes);
            }
        }

        public SelectIndexesViewModel()
        {
            _platformService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IPlatformService>();

            _lanteRexService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ILanteRexService>();

            _notificationService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<INotificationService>();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Registered here and removed in OnDisappearing, so messages are handled only while
            // the page is shown.
            MessengerInstance.Register<ActionMessages>(this, OnActionMessageReceived);

            // An unknown connection state (null) counts as no access, the same as false.
            NoInternetAccess = !_lanteRexService.HasInternetAccess.HasValue ||
                               !_lanteRexService.HasInternetAccess.Value;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            MessengerInstance.Unregister<ActionMessages>(this, OnActionMessageReceived);
        }

        private void OnActionMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, null);
        }

        public bool IsRefreshing { get; set; }

        public PreferredIndexes CurrentPreference
        {
            get => _currentPreference;
            set
            {
                _currentPreference = value;
                RaisePropertyChanged(() => CurrentPreference);
                // Every assignment reloads both lists and resets the selection from the cache, so
                // CurrentPreference must be set before any command or computed property is used.
                LoadIndexes();
            }
        }

        public List<CabinetIndexViewModel> KeyIndexes
        {
            get => _keyIndexes;
            set
            {
                _keyIndexes = value;
                RaisePropertyChanged(() => KeyIndexes);
            }
        }

        private void LoadIndexes()
        {
            var isGroupSearchBy = CurrentPreference.PreferenceType == (int)PreferenceTypes.GroupSearchBy;
            var isKeyIndexes = CurrentPreference.PreferenceType == (int)PreferenceTypes.KeyIndexes;

            using (var helper = new CommonFunctions(_platformService))
            {
                // Fills both lists for the given preference; the helper is disposed once the lists
                // are built.
                helper.LoadIndexes(CurrentPreference, out var allFolderIndexes, out var keyIndexes);

                // Each saved key index starts selected; this list is the one that later taps add
                // to and remove from.
                KeyIndexes = keyIndexes.Select(x => new CabinetIndexViewModel()
                {
                    Index = x.Index,
                    IndexLabel = x.IndexLabel,
                    IsSelected = true
                }).ToList();

                // In key-index mode a folder index is selected when its Index appears in
                // KeyIndexes; otherwise only the one whose Index equals CurrentPreference.Index is
                // selected. For example, with key indexes 3 and 7, rows 3 and 7 start ticked.
                CabinetIndexes =
                    new ObservableCollection<CabinetIndexViewModel>(allFolderIndexes.Select(f => new CabinetIndexViewModel
                    {
                        IndexLabel = f.DisplayName, Index = f.Index,
                        IsSelected = !isKeyIndexes
                            ? f.Index == CurrentPreference.Index
                            : KeyIndexes.Any(i => i.Index == f.Index)
                    }));
            }

            // Key-index mode has no single preferred index, so PreferredIndexViewModel is left
            // untouched there.
            if (!isKeyIndexes)
            {
                // If no row matched the stored index, it falls back to the last-modified-date
                // index for group-search-by and to the original-file-name index otherwise; the
                // setter needs a non-null result.
                PreferredIndexViewModel = CabinetIndexes.FirstOrDefault(i => i.IsSelected) ??
                                          CabinetIndexes.FirstOrDefault(i => isGroupSearchBy
                                              ? i.Index == NonIndexPreferences.LastModifiedDateIndexNumber
                                              : i.Index == NonIndexPreferences.OriginalFileNameIndexNumber);
            }

            SelectIndexText = CurrentPreference.PreferenceType == (int)PreferenceTypes.KeyIndexes
                ? "SELECT INDEXES"
                : "SELECT INDEX";
        }

        public CabinetIndexViewModel PreferredIndexViewModel
        {
            get => _preferredIndexViewModel;
            set
            {
                // Clears the old row first, so at most one row stays selected in single-index
                // mode.
                if (_preferredIndexViewModel != null)
                {
                    _preferredIndexViewModel.IsSelected = false;
                }

                // True only when a different row replaces an existing one, so the first assignment
                // after a load sends no PreferredIndexChanged message.
                var hasChanged = value != _preferredIndexViewModel && _preferredIndexViewModel != null;

                _preferredIndexViewModel = value;
                // The value is dereferenced here, so null must never be assigned.
                _preferredIndexViewModel.IsSelected = true;

                RaisePropertyChanged(() => PreferredIndexViewModel);
                RaisePropertyChanged(() => PreferredIndexViewModel.IsSelected);
                RaisePropertyChanged(() => CabinetIndexes);


                // The cache write runs off the UI thread, and the message is sent only after the
                // write finishes, so receivers reading the cache see the new choice.
                System.Threading.Tasks.Task.Run(() =>
                {
                    UpdateCachedData();
                    if (hasChanged)
                    {
                        MessengerInstance.Send(ActionMessages.PreferredIndexChanged);
                    }
                });
            }
        }

        public ICommand PreferenceSelectedCommand
        {
            get
            {
                // A new command is built on each read of the property.
                return new Xamarin.Forms.Command<CabinetIndexViewModel>(selectedIndex =>
                {
                    if (CurrentPreferenceTypeIsKeyIndexes)
                    {
                        // Matched by Index rather than by object, because KeyIndexes holds objects
                        // created in LoadIndexes that are distinct from the rows in
                        // CabinetIndexes.
                        var index = KeyIndexes.FirstOrDefault(i => i.Index == selectedIndex.Index);

                        if (index != null)
                        {
                            // Tapping a row already in KeyIndexes unticks it and removes the
                            // matching entry; e.g. with key index 5 saved, one tap on row 5
                            // removes it and a second tap adds the row back.
                            selectedIndex.IsSelected = !selectedIndex.IsSelected;
                            if (!selectedIndex.IsSelected)
                            {
                                lock (_cacheLock) KeyIndexes.Remove(index);
                            }
                        }
                        else
                        {
                            // A row not yet in the list is ticked and added as the tapped object
                            // itself.
                            index = selectedIndex;
                            index.IsSelected = true;
                            lock (_cacheLock) KeyIndexes.Add(index);
                        }

                        RaisePropertyChanged(() => CabinetIndexes);
                        // Persists the updated list in the background; UpdateCachedData takes the
                        // same lock, so it never reads KeyIndexes halfway through an edit.
                        System.Threading.Tasks.Task.Run(() => UpdateCachedData());
                    }
                    else
                    {
                        // In single-index mode a tap just replaces the preferred index, and the
                        // setter handles the selection and the cache write.
                        PreferredIndexViewModel = selectedIndex;
                    }
                });
            }
        }

        public string SelectIndexText
        {
            get => _selectIndexText;
            set
            {
                _selectIndexText = value;
                RaisePropertyChanged(() => SelectIndexText);
            }
        }

        private void UpdateCachedData()
        {
            // One write at a time, each reading the selection as it stands then, so a later tap's
            // write is never overtaken by an earlier one's.
            lock (_cacheLock)
            using (var helper = new CommonFunctions(_platformService))
            {
                // The preference itself is passed unchanged; only the list built below reflects
                // the user's choice.
                var preferredIndex = CurrentPreference;
                List<PreferredIndexes> keyIndexes;
                // In single-index mode the list has exactly one entry, built from the cabinet
                // details of CurrentPreference and the index of PreferredIndexViewModel.
                if (!CurrentPreferenceTypeIsKeyIndexes)
                {
                    keyIndexes = new List<PreferredIndexes>
                    {
                        new PreferredIndexes
                        {
                            CabinetId = CurrentPreference.CabinetId,
                            Index = PreferredIndexViewModel.Index,
                            CabinetName = CurrentPreference.CabinetName,
                            IndexLabel = PreferredIndexViewModel.IndexLabel,
                            PreferenceType = CurrentPreference.PreferenceType
                        }
                    };
                }
                else
                {
                    // Key-index mode saves one entry per selected key index with the type forced
                    // to KeyIndexes; if the user has unticked all of them, an empty list is saved.
                    keyIndexes = KeyIndexes.Select(i => new PreferredIndexes()
                    {
                        CabinetName = CurrentPreference.CabinetName,
                        Index = i.Index,
                        CabinetId = CurrentPreference.CabinetId,
                        PreferenceType = (int)PreferenceTypes.KeyIndexes,
                        IndexLabel = i.IndexLabel
                    }).ToList();
                }

                helper.UpdateCachedData(preferredIndex, keyIndexes);
            }
        }

        /// <summary>
        /// These flags read CurrentPreference each time and only make sense once it has been set.
        /// </summary>
        public bool CurrentPreferenceTypeIsGroupSearchBy => CurrentPreference.PreferenceType == (int)PreferenceTypes.GroupSearchBy;

        public bool CurrentPreferenceTypeIsKeyIndexes => CurrentPreference.PreferenceType == (int)PreferenceTypes.KeyIndexes;

        public bool CurrentPreferenceTypeIsFileName => CurrentPreference.PreferenceType == (int)PreferenceTypes.FileName;
    }
}
