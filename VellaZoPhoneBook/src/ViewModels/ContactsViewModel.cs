/*
 * Drives the contact list screen. It loads contacts for the chosen filter (all, favourites or
 * recent), turns people and teams into summary items, and groups them under ordered headings for
 * binding. Each loader (ShowSearchResults, LoadFavourites, LoadRecentContacts) fills
 * _unfilteredContacts through BuildSummaries. It then runs ShowSummaryGroups on the main thread,
 * which filters by SearchText and publishes SummariesGrouped. For the All filter the data comes
 * from a server search kept in _previousSearchResults. Favourites and recents come from local
 * lists. Changing SelectedFilter reloads the list straight away.
 */
using System;
using VellaZo.PhoneBook.Data.Models.Core;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using VellaZo.PhoneBook.Data.Models.Contacts;
using System.Windows.Input;
using ZENLANIX.Client.Shared.Services;
using Xamarin;
using VellaZo.PhoneBook.Data.Models.Settings;

namespace VellaZo.PhoneBook.ViewModels
{
    internal class ContactsViewModel : BaseViewModel
    {
        private ICommand _searchContactsCommand;
        private ICommand _refreshEmployeesCommand;
        
        /// <summary>
        /// Built anew by ShowSummaryGroups and replaced whole; it is never edited in place.
        /// </summary>
        private Dictionary<ContactListHeaderViewModel, List<ContactSummaryViewModel>> _summariesGrouped;
         /// <summary>
         /// Summary items for the current filter before search-text filtering and grouping.
         /// ShowSummaryGroups filters this list each time it runs.
         /// </summary>
         private IEnumerable<ContactSummaryViewModel> _unfilteredContacts= new List<ContactSummaryViewModel>();
        /// <summary>
        /// Last server search result for the All filter, kept so that a later appearance can
        /// regroup it without searching again.
        /// </summary>
        private PhoneBookSummary _previousSearchResults= new PhoneBookSummary();
        private string _searchText;
        private int _selectedFilter = (int)ContactFilter.All;
        private string _searchPlaceholder = "Search All";
        private bool _searchVisible;

        public ContactsViewModel()
        {

        }
       
        public async override void OnViewAppearing()
        {
            base.OnViewAppearing();
            SearchVisible = true;
            
            // On the first appearance of a new app instance, the flag is cleared at once and the
            // first-run setting is stored as false. The user's contact data is then brought up to
            // date and the list is built for the current filter.
            if (App.Instance.NewInstance == true)
            {
                IsBusy = true;
                App.Instance.NewInstance = false;
                BusyMessage = "Welcome to Graham...";

                if(App.Instance.Svc.FirstRun())
                {
                    App.Instance.Svc.SaveSetting(SettingsKeys.FirstRun, "False");
                }

                //make sure were up to date
                await App.Instance.Svc.UpdateUserContactInfo();

                RefreshContactList();

                BusyMessage = "";
                IsBusy = false;
            }
            else
            { 
                // On later appearances, a pending download request is handled first. Its flag is
                // cleared before awaiting, so the download runs once.
                if (App.Instance.UpdateUserContactInfo == true)
                {
                    IsBusy = true;
                    BusyMessage = "Downloading your contacts...";
                    App.Instance.UpdateUserContactInfo = false;
                    await App.Instance.Svc.UpdateUserContactInfo();

                    BusyMessage = "";
                    IsBusy = false;
                }

                // For All, the stored search results are only regrouped with the current search
                // text. Favourites and recents are re-read from the local lists.
                if (SelectedFilter == (int)ContactFilter.All)
                {
                    ShowSummaryGroups();
                }
                else if (SelectedFilter != (int)ContactFilter.All)
                {
                    RefreshContactList();
                }
            }
        }

        private List<ContactSummaryViewModel> BuildSummaries(PhoneBookSummary result)
        {
            // Group summaries such as "(3 of 10)" are built only for the All filter.
            var includeGroupData = SelectedFilter == (int)ContactFilter.All;
            var results = new List<ContactSummaryViewModel>();

            try
                    {
                        if (result != null && result.People != null)
                        {
                            foreach (var person in result.People)
                            {
                                var item = new ContactSummaryViewModel();
                                item.Entity = person;

                                if (person != null)
                                {
                                    item.GroupName = "Employees";
                                    if (includeGroupData == true)
                                    {


                                        string fragA="";
                                        string fragB="";

                                        // Only the first two space-separated words of SearchText
                                        // count here. With no words, a new GUID string serves as
                                        // both fragments, so no name is expected to match and the
                                        // count is 0. With one word, both fragments are that word.
                                        var fragments = SearchText.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                                        if (fragments.Length == 0)
                                        {
                                            fragB = fragA = Guid.NewGuid().ToString();
                                        }
                                        else if (fragments.Length == 1)
                                            fragB = fragA = fragments[0].ToLower();
                                        else
                                        {
                                            fragA = fragments[0].ToLower();
                                            fragB = fragments[1].ToLower();
                                        }
                                        // Counts people whose first or last name contains fragA
                                        // and whose first or last name also contains fragB. For
                                        // the search "ann lee", a person named Ann Leeds counts,
                                        // since "ann" is in the first name and "lee" in the last.
                                        // Paired with result.TotalPeople, this gives text such as
                                        // "(1 of 25)".
                                        var counter = result.People.Count(pp => (pp.FirstName.ToLower().Contains(fragA) || pp.LastName.ToLower().Contains(fragA)) && (pp.FirstName.ToLower().Contains(fragB) || pp.LastName.ToLower().Contains(fragB)));
                                        item.GroupSummary = string.Format("({0} of {1})", counter, result.TotalPeople);
                                    }
                                    // People are matched later by Name alone, while teams below
                                    // are matched by name and T3Code joined together.
                                    item.SearchText = person.Name;
                                    item.PrimaryDetail = person.Name;
                                    if(person.Team !=null)
                                        item.SecondaryDetail = string.Format("{0} ({1})",person.Team.Name, person.Team.T3Code);

                                }
                                results.Add(item);
                            }
                        }
                        if (result != null && result.Teams != null)
                        {
                            foreach (var t in result.Teams)
                            {
                                if (t != null)
                                {
                                    var item = new ContactSummaryViewModel();
                                    item.Entity = t;
                                    item.GroupName = "Teams (T3)";

                                    if (includeGroupData == true)
                                    {
                                      
                                            string fragA="";
                                            string fragB="";

                                            var fragments = SearchText.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                                            if (fragments.Length == 0)
                                            {
                                                fragB = fragA = Guid.NewGuid().ToString();
                                            }
                                            else if (fragments.Length == 1)
                                                fragB = fragA = fragments[0].ToLower();
                                            else
                                            {
                                                fragA = fragments[0].ToLower();
                                                fragB = fragments[1].ToLower();
                                            }
                                            // The same two-fragment count for teams, checked
                                            // against the name or the T3Code.
                                            var counter = result.Teams.Count(tt => (tt.Name.ToLower().Contains(fragA) || tt.T3Code.ToLower().Contains(fragA)) && (tt.Name.ToLower().Contains(fragB) || tt.T3Code.ToLower().Contains(fragB)));
                                         
                                        item.GroupSummary = string.Format("({0} of {1})", counter, result.TotalTeams);
                                    }

                                    item.PrimaryDetail = t.Name;

                                    // Teams other than the user's own get SortOrder 1.
                                    // ShowSummaryGroups orders by SortOrder first, so these teams
                                    // come after items with a lower order.
                                    if (App.Instance.Svc.IsMyTeam(t.ID) == true)
                                    {
                                        item.SecondaryDetail = string.Format("{0} (My Team)", t.T3Code);
                                    }
                                    else
                                    {
                                        item.SecondaryDetail = t.T3Code;
                                        item.SortOrder = 1;
                                    }
                                    item.SearchText = t.Name + t.T3Code;
                                    results.Add(item);
                                }
                            }
                        }


                    }
            catch(Exception ex)
            {
                // Any failure while building is reported as a warning, and the items built so far
                // are returned, so the list shows a partial result.
                Insights.Report(ex, Insights.Severity.Warning);
            }

            return results;
        }

        private void ShowSearchResults()
        {
            // An empty search, or no stored result, resets to an empty summary, so the All list
            // shows nothing rather than old results.
            if (string.IsNullOrEmpty(SearchText) || _previousSearchResults == null)
            {
             _previousSearchResults = new PhoneBookSummary();
            }

            _unfilteredContacts = BuildSummaries(_previousSearchResults);

            // Summaries are built on the calling thread, but grouping sets the bound
            // SummariesGrouped, so it is posted to the main thread.
            Device.BeginInvokeOnMainThread(() => 
                {
                    ShowSummaryGroups();
                });
        }

        

        /// <summary>
        /// Builds summaries from the locally stored favourites. No group summaries are made,
        /// because the filter is not All.
        /// </summary>
        private  void LoadFavourites()
        {
            var results = App.Instance.Svc.GetLocalFavouriteContacts();
            _unfilteredContacts = BuildSummaries(results);
            Device.BeginInvokeOnMainThread(() =>
                {
                    ShowSummaryGroups();                    
                });
              
          
        }

        /// <summary>
        /// Same as LoadFavourites, but fed from the local recent contacts.
        /// </summary>
        private void LoadRecentContacts()
        {
            var results = App.Instance.Svc.GetLocalRecentContacts();
            _unfilteredContacts = BuildSummaries(results);
            Device.BeginInvokeOnMainThread(() =>
                {
                    ShowSummaryGroups();
          
                });

        }

        private void ShowSummaryGroups()
        {
            
            Dictionary<ContactListHeaderViewModel, List<ContactSummaryViewModel>> groupedResult = new Dictionary<ContactListHeaderViewModel, List<ContactSummaryViewModel>>();
            // The service supplies group keys in display order. Each key is compared with an
            // item's GroupName, such as "Employees" or "Teams (T3)".
            var groupOrder = App.Instance.Svc.GetContactGroupsOrdered();

            // A null SearchText is treated as empty, which gives no fragments. All over an empty
            // set is true, so then every item in the group passes.
            string[] fragments = (SearchText??"").ToLower().Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);

            foreach (var item in groupOrder)
            {
                // An item passes when every search word appears in its lowercased SearchText, in
                // any order. For example, "op fin" matches a team named "Finance Operations".
                // Matches are sorted by SortOrder, then by PrimaryDetail.
                var groupItems = (from emp in _unfilteredContacts
                                  where emp.GroupName == item.Key
                                  let matching = emp.SearchText.ToLower()
                                  where fragments.All(x => matching.Contains(x))
                                  orderby emp.SortOrder, emp.PrimaryDetail
                                  select emp).ToList();

                            var header = new ContactListHeaderViewModel();
                            header.Heading = item.Key;

                            // The heading summary is taken from the group's first item, since one
                            // BuildSummaries call gives every item in a group the same text. Empty
                            // groups still get a header and an empty list.
                            if (groupItems.Count > 0 && string.IsNullOrEmpty(groupItems.First().GroupSummary) == false)
                            {
                                header.GroupSummary = groupItems.First().GroupSummary;
                            }

                    groupedResult.Add(header, groupItems);

            }

            SummariesGrouped = groupedResult;
        }

        public ICommand SearchContactsCommand
        {
            get
            {
                return _searchContactsCommand ??
                       (_searchContactsCommand = new Command(async () =>
                           {
                                // The command does nothing under the Favs or Recents filters.
                                if(SelectedFilter==(int)ContactFilter.All)
                               {
                                       IsBusy = true;
                                       BusyMessage = "Searching contacts...";
                                       // The result is kept for later regrouping.
                                       // ShowSearchResults still clears the list if SearchText is
                                       // empty.
                                       _previousSearchResults = await App.Instance.Svc.SearchContacts(SearchText);
                                       ShowSearchResults();
                                       IsBusy = false;
                                       BusyMessage = "";
                               }
                           }));
            }
        }

        public ICommand RefreshEmployeesCommand
        {
            get
            {
                return _refreshEmployeesCommand ??
                       (_refreshEmployeesCommand = new Command(() =>
                           {
                            RefreshContactList();

                           }));
            }
        }

        

        public void RefreshContactList()
        {
            // Also sets the placeholder to match the filter. A value outside the three known
            // filters changes nothing.
            switch (SelectedFilter)
            {
                case (int)ContactFilter.All:
                    SearchPlaceholder = "Search All";
                    ShowSearchResults(); break;
                case (int)ContactFilter.Favs:
                    SearchPlaceholder = "Search Favourites";
                    LoadFavourites(); break;
                case (int)ContactFilter.Recents:
                    SearchPlaceholder = "Search Recent";
                    LoadRecentContacts(); break;
            }
        }

        public Dictionary<ContactListHeaderViewModel, List<ContactSummaryViewModel>> SummariesGrouped
        {
            get { return _summariesGrouped; }
            set
            {
                _summariesGrouped = value;
                NotifyPropertyChanged();
            }
        }

    
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                SetProperty(ref _searchText, value);
            }
        }

        public string SearchPlaceholder
        {
            get { return _searchPlaceholder; }
            set
            {
                SetProperty(ref _searchPlaceholder, value);
            }
        }

        public int SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                // The list is reloaded on every set, even when the value is unchanged, because the
                // SetProperty result is not checked.
                SetProperty(ref _selectedFilter, value);  
                RefreshContactList();
            }
        }

        public bool SearchVisible
        {
            get { return _searchVisible; }
            set
            {
                SetProperty(ref _searchVisible, value);
            }
        }


        
    }
}
