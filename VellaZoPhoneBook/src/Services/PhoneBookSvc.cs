/*
 * Acts as the app's gateway between UI code and the backend API, backed by a lazily created local
 * database that serves both as a cache and as an offline queue. User actions such as favouriting,
 * opening a contact, reading an alert or story, or changing a setting are written locally first.
 * They are then sent to the server when CheckNetworkStatus allows their category, and queued in
 * the database when it does not or the send fails. When device security reports authentication,
 * server settings are pulled and the queued actions are uploaded in parallel, with only the
 * successful ones dequeued before the queue is saved. Reads of alerts, news, searches and HTML
 * content try the server first and fall back to cached data, and returned contacts are relinked so
 * people point at team objects and teams list their members.
 */
namespace VellaZo.PhoneBook.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using ZENLANIX.Client.Shared.Auth;
    using ZENLANIX.Client.Shared.Services;
    using ZENLANIX.Client.Shared.Utils;
    using VellaZo.PhoneBook.Data;
    using VellaZo.PhoneBook.Data.Models.Alerts;
    using VellaZo.PhoneBook.Data.Models.Contacts;
    using VellaZo.PhoneBook.Data.Models.News;
    using VellaZo.PhoneBook.Data.Models.Settings;
    using VellaZo.PhoneBook.Models.AppManagement;
    using VellaZo.PhoneBook.Utils;
    using VellaZo.PhoneBook.ViewModels;
    using Xamarin;
    using Xamarin.Forms;
    using XLabs.Ioc;
    using XLabs.Platform.Services;
    using XLabs.Platform.Services.Email;

    /// <summary>
    /// Requests go through the inherited Execute, and callers here only look at the response's
    /// Success and Payload.
    /// </summary>
    public class PhoneBookSvc : PhoneBookSvcBaseModernHttp
    {
        /// <summary>
        /// Resolved once in the constructor; CheckNetworkStatus reads both backend reachability and
        /// the current connection type from it.
        /// </summary>
        private INetworkServices _networking;

        /// <summary>
        /// The true argument makes the Lazy thread-safe, so the first access can come from the
        /// Task.Run workers in BackgroundQueueUpload and still yield a single database instance.
        /// </summary>
        private Lazy<PhoneBookJArrayDb> mDatabase = new Lazy<PhoneBookJArrayDb>(
           () => new PhoneBookJArrayDb(), true);

        public PhoneBookSvc()
            : base()
        {
            _networking = DependencyService.Get<INetworkServices>();

            // Registers the sync as an authentication callback; Ignore is applied to the returned
            // task so the constructor does not await it.
            DeviceSecurity.OnAuthenticated(() =>
            {
                SyncAppWithServer().Ignore();
            });
        }

        private async Task SyncAppWithServer()
        {
            // The authentication state is checked again when the sync starts, and nothing is sent
            // if it is false.
            if (!DeviceSecurity.IsAuthenticated)
                return;

            // Server settings are pulled before the queue upload, so the mobile-data flags read by
            // CheckNetworkStatus reflect server values where they differ and none is queued.
            await UpdateSettings();
            // BackgroundQueueUpload is async void, so this call returns at its first await and
            // SyncAppWithServer completes before the upload does.
            BackgroundQueueUpload();
        }

        /// <summary>
        /// The first read of this property builds the database.
        /// </summary>
        private PhoneBookJArrayDb Database => (mDatabase.Value);

        /// <summary>
        /// Decides whether a request of the given category may go out now. It returns false when
        /// the backend host is unreachable or the status is None. Settings, and any category whose
        /// mobile-data setting parses as true, need NetworkStatus.Any; the others need WiFi.
        /// Example: Contacts with the setting "False" and a current status other than WiFi leaves
        /// requireStatus at WiFi and returns false.
        /// </summary>
        private bool CheckNetworkStatus(DataUsageCategory category)
        {
            // When the VELLAZO_API_ROOT environment variable exists at all, the host of
            // AuthService.ApiRoot is probed; otherwise the fixed host name is probed.
            bool networkAvailable = _networking.IsBackendOnline(Environment.GetEnvironmentVariable("VELLAZO_API_ROOT") != null ? new Uri(AuthService.ApiRoot).Host : "phonebook-api.example");

            if (!networkAvailable)
            {
                return false;
            }

            if (networkAvailable && _networking.CurrentStatus == NetworkStatus.None)
            {
                return false;
            }

            NetworkStatus requireStatus = NetworkStatus.WiFi;

            bool downloadContactsOnMobile;
            // The default "True" lets an unsaved setting allow mobile data. TryParse leaves the
            // flag false for any text other than a true or false value, so a malformed setting
            // behaves like "False".
            bool.TryParse(App.Instance.Svc.GetSetting(SettingsKeys.DownloadContactsUsingMobileData, "True"), out downloadContactsOnMobile);
            bool downloadNewsOnMobile;
            bool.TryParse(App.Instance.Svc.GetSetting(SettingsKeys.DownloadNewsUsingMobileData, "True"), out downloadNewsOnMobile);
            bool downloadAlertsOnMobile;
            bool.TryParse(App.Instance.Svc.GetSetting(SettingsKeys.DownloadAlertsUsingMobileData, "True"), out downloadAlertsOnMobile);

            // Categories without a case here keep the WiFi requirement.
            switch (category)
            {
                case DataUsageCategory.Settings:
                    requireStatus = NetworkStatus.Any;
                    break;
                case DataUsageCategory.Contacts:
                    if (downloadContactsOnMobile)
                    {
                        requireStatus = NetworkStatus.Any;
                    }
                    break;
                case DataUsageCategory.News:
                    if (downloadNewsOnMobile)
                    {
                        requireStatus = NetworkStatus.Any;
                    }
                    break;
                case DataUsageCategory.Alerts:
                    if (downloadAlertsOnMobile)
                    {
                        requireStatus = NetworkStatus.Any;
                    }
                    break;
            }

            // WiFi passes for every category; any other status passes only when it equals
            // requireStatus.
            if (networkAvailable && (_networking.CurrentStatus == requireStatus || _networking.CurrentStatus == NetworkStatus.WiFi))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uploads every queued action whose category passes the network check, starting one
        /// Task.Run worker per item. The check runs once per category, not per item. Workers record
        /// successful items in shared lists, and after all of them finish those items are dequeued
        /// and the queue is saved once. Items whose send failed stay queued for the next sync.
        /// </summary>
        private async void BackgroundQueueUpload()
        {
            // This anonymous object holds the success lists and is also the lock target, because
            // List is not safe for concurrent Add calls from the workers.
            var actionsSent = new
            {
                favouritesSent = new List<ContactBase>(),
                recentSent = new List<ContactBase>(),
                alertsRead = new List<long>(),
                storiesRead = new List<long>(),
                settingsSent = new List<string>(),
            };

            List<Task> tasks = new List<Task>();

            if (CheckNetworkStatus(DataUsageCategory.Contacts))
            {
                // Each worker starts as soon as it is created, and the C# foreach gives every
                // lambda its own copy of item.
                foreach (var item in Database.GetQueuedRecentContacts())
                {
                    var t = Task.Run(async () =>
                    {
                        bool sent = await SendRecent(item);

                        if (sent)
                        {
                            lock (actionsSent)
                            {
                                actionsSent.recentSent.Add(item);
                            }
                        }
                    });

                    tasks.Add(t);
                }

                foreach (var item in Database.GetQueuedFavouriteContacts())
                {
                    var t = Task.Run(async () =>
                    {
                        bool sent = await SendFavourite(item);

                        if (sent)
                        {
                            lock (actionsSent)
                            {
                                actionsSent.favouritesSent.Add(item);
                            }
                        }
                    });

                    tasks.Add(t);
                }
            }

            if (CheckNetworkStatus(DataUsageCategory.News))
            {
                // Each entry pairs a story id with its queued read count; the count is sent, and
                // on success only the id is recorded for dequeuing.
                foreach (var item in Database.GetQueuedReadsPerStory())
                {
                    var t = Task.Run(async () =>
                    {
                        // SendReadStory returns the whole ApiResponse, so Success is read here
                        // instead of a bool.
                        var response = await SendReadStory(item.Key, item.Value);

                        if (response.Success)
                        {
                            lock (actionsSent)
                            {
                                actionsSent.storiesRead.Add(item.Key);
                            }
                        }
                    });

                    tasks.Add(t);
                }
            }
            if (CheckNetworkStatus(DataUsageCategory.Alerts))
            {
                foreach (var item in Database.GetQueuedReadAlerts())
                {
                    var t = Task.Run(async () =>
                    {
                        bool sent = await SendAlertRead(item);

                        if (sent)
                        {
                            lock (actionsSent)
                            {
                                actionsSent.alertsRead.Add(item);
                            }
                        }
                    });

                    tasks.Add(t);
                }
            }

            if (CheckNetworkStatus(DataUsageCategory.Settings))
            {
                // ToList copies the queued settings into a separate list before any worker runs.
                foreach (var item in Database.GetOfflineQueue().Settings.ToList())
                {
                    var t = Task.Run(async () =>
                    {
                        bool sent = await SendSetting(item.Key, item.Value);

                        if (sent)
                        {
                            lock (actionsSent)
                            {
                                actionsSent.settingsSent.Add(item.Key);
                            }
                        }
                    });

                    tasks.Add(t);
                }
            }

            // Dequeuing waits for every send to end, so the database queue is only changed here
            // and not from worker threads. If a worker throws, WhenAll rethrows and nothing is
            // dequeued or saved.
            await Task.WhenAll(tasks);

            foreach (var item in actionsSent.favouritesSent)
            {
                Database.DequeueFavourite(item);
            }

            foreach (var item in actionsSent.alertsRead)
            {
                Database.DequeueReadAlert(item);
            }

            foreach (var item in actionsSent.storiesRead)
            {
                Database.DequeueReadStory(item);
            }

            foreach (var item in actionsSent.recentSent)
            {
                Database.DequeueRecentContact(item);
            }

            foreach (var item in actionsSent.settingsSent)
            {
                Database.DequeueSetting(item);
            }

            // A single save persists all the dequeues, and it runs even when nothing was sent.
            Database.SaveOfflineQueue();
        }
        #region Settings

        /// <summary>
        /// Pulls the server's settings when the network check allows it; a failed fetch leaves
        /// local settings untouched.
        /// </summary>
        public async Task UpdateSettings()
        {

            if (CheckNetworkStatus(DataUsageCategory.Settings))
            {
                var result = await Execute<List<Data.Models.Settings.Setting>>("Settings/GetSettings", HttpMethod.Get);

                if (result.Success)
                {
                    // save setting
                    foreach (var s in result.Payload.Where(s => !Database.GetOfflineQueue().Settings.ContainsKey(s.Name)))
                    {
                        // Settings with a pending queued change are skipped, so a server value
                        // cannot overwrite a local edit that has not been uploaded yet.
                        Database.SaveSetting(s.Name, s.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the local database and passes the default through to LoadSetting.
        /// </summary>
        public string GetSetting(string settingName, string defaultValue = "")
        {
            return Database.LoadSetting(settingName, defaultValue);
        }

        /// <summary>
        /// The value is saved locally before any network work, so GetSetting returns it immediately
        /// whatever the server outcome. The FirstRun key is never sent or queued and stays on the
        /// device.
        /// </summary>
        public async Task SaveSetting(string settingName, string value)
        {
            Database.SaveSetting(settingName, value);

            if (settingName != SettingsKeys.FirstRun)
            {
                if (CheckNetworkStatus(DataUsageCategory.Settings))
                {
                    // A failed send is queued like an offline change; the queue upload sends it
                    // at the next sync.
                    if (!await SendSetting(settingName, value))
                    {
                        Database.QueueSetting(settingName, value);
                    }
                }
                else
                {
                    Database.QueueSetting(settingName, value);
                }
            }
        }

        /// <summary>
        /// Sends name and value with a PUT and reduces the response to its Success flag;
        /// SaveSetting and the queue upload both rely on this bool.
        /// </summary>
        public async Task<bool> SendSetting(string name, string value)
        {
            var data = new Dictionary<string, string>
            {
                {"name", name},
                {"value", value},
            };

            var send = await Execute<bool>("Settings/SaveSetting", HttpMethod.Put, data);

            return send.Success;
        }

        #endregion

        #region App Management

        /// <summary>
        /// The name of the Device.OS value is sent as the platform. Null is returned when there is
        /// no response or it is unsuccessful, so callers must handle null.
        /// </summary>
        public async Task<List<AppDetails>> GetApps()
        {
            var platform = Device.OS.ToString();

            var data = new Dictionary<string, string>
            {
                {"platform", platform},
            };

            var result = await Execute<List<AppDetails>>("AppManagement/GetApps", HttpMethod.Get, data);

            if (result != null && result.Success)
            {
                return result.Payload;
            }

            return null;
        }

        #endregion

        #region Data
        /// <summary>
        /// Method names are matched exactly and case-sensitively; a contact method other than
        /// "Email" or "Phone" does nothing.
        /// </summary>
        public void ExecuteContactMethod(Page from, ContactMethod c)
        {
            if (c.Method == "Email")
            {
                var email = Resolver.Resolve<IEmailService>();

                // The platform email service is preferred; when it is missing or cannot send, a
                // mailto URI is opened instead.
                if (email != null && email.CanSend)
                {
                    email.ShowDraft(string.Empty, string.Empty, false, c.Value);
                }
                else
                {
                    try
                    {
                        Device.OpenUri(new Uri(string.Format("mailto://{0}", c.Value)));
                    }
                    catch (Exception ex)
                    {
                        // The exception is reported to Insights as a warning. The DisplayAlert
                        // task is not awaited, so the method returns before the alert is
                        // dismissed.
                        Insights.Report(ex, Insights.Severity.Warning);

                        // Fall back to an email required error message
                        Application.Current.MainPage.DisplayAlert("Can't send email", string.Format("There was a problem creating the email draft.\r\n{0}", ex.Message), "OK");
                    }
                }
            }

            if (c.Method == "Phone")
            {
                // The cleaned number is passed straight to the resolved phone service.
                string dialString = CleanPhoneNumber(c.Value);

                var phoneService = Resolver.Resolve<IPhoneService>();
                phoneService.DialNumber(dialString);
            }
        }

        /// <summary>
        /// Strips backslash, parentheses, spaces and slashes while keeping digits, plus signs,
        /// hyphens and dots. Example: "(02) 9876 5432" becomes "0298765432", and "+61 2/1234"
        /// becomes "+6121234".
        /// </summary>
        private string CleanPhoneNumber(string phoneNumber)
        {
            var unwantedChars = @"\() /";

            // Regex.Escape makes every unwanted character literal inside the character class.
            var regex = string.Format("[{0}]", System.Text.RegularExpressions.Regex.Escape(unwantedChars));

            return System.Text.RegularExpressions.Regex.Replace(phoneNumber, regex, string.Empty);
        }

        /// <summary>
        /// Starts from the locally stored favourite teams and people. When the current user is
        /// known, it adds the user's own team and its members. It also identifies the user to
        /// Insights before linking people and teams.
        /// </summary>
        public PhoneBookSummary GetLocalFavouriteContacts()
        {
            var teams = Database.GetFavouriteTeams();
            var people = Database.GetFavouritePeople();

            // Include team members
            var user = UserModel.Current.AsPerson;
            var userInfo = new Dictionary<string, string>();

            if (user != null)
            {
                userInfo.Add("name", user.Name);

                var email = user.ContactMethods.FirstOrDefault(cm => { return cm.Method == "Email"; });

                if (email != null)
                {
                    userInfo.Add("email", email.Value);
                }

                // Equality is by ID, so separately loaded copies of the same person or team count
                // as one.
                var personComparer = new InlineComparer<Person>(
                    (x, y) => x.ID == y.ID,
                    (Person x) => x.ID.GetHashCode());

                var teamComparer = new InlineComparer<Team>(
                    (x, y) => x.ID == y.ID,
                    (Team x) => x.ID.GetHashCode());

                var myTeamMembers = Database.GetTeamMembers(user.TeamId);

                if (!teams.Contains(user.Team, teamComparer))
                {
                    teams.Add(user.Team);
                }

                // Union keeps the first occurrence, so a favourite person's object wins over a
                // team-member copy with the same ID.
                people = people.Union(myTeamMembers, personComparer).ToList();
            }

            // This also runs when the user is null, with an empty info dictionary.
            Insights.Identify(UserModel.Current.UserId.ToString(), userInfo);

            // The type check keeps a person and a team that share an ID as separate entries; the
            // hash uses only the ID, so they just share a bucket.
            var contactComparer = new InlineComparer<ContactBase>(
                   (x, y) => x.ID == y.ID && x.GetType() == y.GetType(),
                   (ContactBase x) => x.ID.GetHashCode());

            var contacts = teams.Union<ContactBase>(people, contactComparer).ToList();
            // The contacts list is built only so people and teams link to each other. The summary
            // returns the separate lists, whose objects now carry those links.
            ReconnectPeopleWithTeams(contacts);

            return new PhoneBookSummary()
            {
                People = people,
                Teams = teams
            };
        }

        /// <summary>
        /// The local favourite state changes first; the server is then updated, or the change is
        /// queued for BackgroundQueueUpload.
        /// </summary>
        public async Task UpdateFavourite(ContactBase c)
        {
            // Update local db
            Database.UpdateFavourite(c);

            if (CheckNetworkStatus(DataUsageCategory.Contacts))
            {
                if (!await SendFavourite(c))
                {
                    Database.QueueFavourite(c);
                }
            }
            else
            {
                Database.QueueFavourite(c);
            }
        }

        /// <summary>
        /// A person is sent to SetFavouritePerson with personId and a team to SetFavouriteTeam with
        /// teamId. The flag is sent as bool.ToString text, "True" or "False".
        /// </summary>
        private async Task<bool> SendFavourite(ContactBase c)
        {
            var data = new Dictionary<string, string>();
            var endpoint = string.Empty;

            if (c is Person)
            {
                endpoint = "SetFavouritePerson";
                data.Add("personId", c.ID.ToString());
            }
            else if (c is Team)
            {
                endpoint = "SetFavouriteTeam";
                data.Add("teamId", c.ID.ToString());
            }

            data.Add("isFavourite", c.IsFavourite.ToString());

            // Update on server
            var result = await Execute<int>("Contacts/" + endpoint, HttpMethod.Post, data);

            return result.Success;
        }

        public async Task AddToRecent(ContactBase c)
        {
            // The timestamp is set before sending, so the server request, the queue and the local
            // recent list all carry the same UTC time.
            c.LastAccessed = DateTime.UtcNow;

            if (CheckNetworkStatus(DataUsageCategory.Contacts))
            {
                if (!await SendRecent(c))
                {
                    Database.QueueRecentContact(c);
                }
            }
            else
            {
                Database.QueueRecentContact(c);
            }

            // Need to set locally no matter what
            // Update local db
            if (c is Person)
            {
                Database.AddPersonToRecentContacts(c as Person);
            }
            else if (c is Team)
            {
                Database.AddTeamToRecentContacts(c as Team);
            }
        }

        private async Task<bool> SendRecent(ContactBase c)
        {
            var data = new Dictionary<string, string>();
            var endpoint = string.Empty;

            if (c is Person)
            {
                endpoint = "SetRecentPerson";
                data.Add("personId", c.ID.ToString());
            }
            else if (c is Team)
            {
                endpoint = "SetRecentTeam";
                data.Add("teamId", c.ID.ToString());
            }

            // DateTime.ToString uses the current culture, so the text format of openDate follows
            // the device locale.
            data.Add("openDate", c.LastAccessed.ToString());

            // Update on server
            var result = await Execute<int>("Contacts/" + endpoint, HttpMethod.Post, data);

            return result.Success;
        }

        /// <summary>
        /// Unlike the favourites list, this Union uses ContactBase's default equality, with no ID
        /// comparer.
        /// </summary>
        public PhoneBookSummary GetLocalRecentContacts()
        {
            var people = Database.GetRecentPeople();
            var teams = Database.GetRecentTeams();

            var contacts = people.OfType<ContactBase>().Union(teams.OfType<ContactBase>()).ToList();
            ReconnectPeopleWithTeams(contacts);

            return new PhoneBookSummary()
            {
                People = people,
                Teams = teams
            };
        }

        public async Task UpdateUserContactInfo()
        {
            // Public entry point for the private refresh below.
            await RefreshCurrentUserInfo();
        }

        /// <summary>
        /// When the network check allows and the request succeeds, it replaces the cached teams and
        /// people, favourites and recents, and records the current user id. That id is stored both
        /// as a setting and on UserModel.Current; on failure nothing changes.
        /// </summary>
        private async Task RefreshCurrentUserInfo()
        {
            if (CheckNetworkStatus(DataUsageCategory.Contacts))
            {
                var result = await Execute<UserContactInfo>("Contacts/GetCurrentUserInfo", HttpMethod.Get);

                if (result.Success)
                {
                    // Save teams first, as they're referenced by people
                    Database.SaveTeams(result.Payload.Teams);
                    Database.SavePeople(result.Payload.People);
                    // nameof gives the literal key "CurrentUserId".
                    Database.SaveSetting(nameof(result.Payload.CurrentUserId), result.Payload.CurrentUserId.ToString());

                    Database.UpdateFavouritePeople(result.Payload.FavouriteContacts);
                    Database.UpdateFavouriteTeams(result.Payload.FavouriteTeams);

                    ProcessRecents(result.Payload);

                    UserModel.Current.UserId = result.Payload.CurrentUserId;
                }
            }
        }

        /// <summary>
        /// Joins the recent ID lists to full objects from the same payload. IDs without a matching
        /// object are dropped, and the join keeps the order of the recent lists.
        /// </summary>
        private void ProcessRecents(UserContactInfo payload)
        {
            var recentPeople =
                from r in payload.RecentContacts
                join p in payload.People on r equals p.ID
                select p;

            // Save recent people to local db
            Database.UpdateRecentItems(recentPeople);

            var recentTeams =
                from r in payload.RecentTeams
                join t in payload.Teams on r equals t.ID
                select t;

            // Save recent teams to local db
            Database.UpdateRecentItems(recentTeams);
        }

        public List<Person> GetTeamMembers(long teamId)
        {
            return Database.GetTeamMembers(teamId);
        }

        public bool IsMyTeam(long teamId)
        {
            var user = UserModel.Current.AsPerson;
            // With no current user the null-conditional gives null, which never equals a long, so
            // the result is false.
            return user?.TeamId == teamId;
        }

        public Person GetPerson(long personId)
        {
            return Database.GetPerson(personId);
        }

        public Team GetTeam(long? teamId)
        {
            // A null id returns null without touching the database.
            if (!teamId.HasValue)
                return null;

            return Database.GetTeam(teamId.Value);
        }

        /// <summary>
        /// Two passes over the same set. Each person takes its team from the set, or else from the
        /// database when it has a TeamId. Each team's Members is then rebuilt from the people in
        /// the set only, not the full team. Example: with team 5 and persons 1 (TeamId 5) and 2
        /// (TeamId 7), team 5 gets Members [1] and person 2 gets team 7 from the database.
        /// </summary>
        private void ReconnectPeopleWithTeams(IEnumerable<ContactBase> contacts)
        {
            foreach (var person in contacts.OfType<Person>())
            {
                person.Team = contacts.OfType<Team>().FirstOrDefault((t) => { return t.ID == person.TeamId; });

                if (person.Team == null)
                {
                    if (person.TeamId.HasValue)
                    {
                        person.Team = Database.GetTeam(person.TeamId.Value);
                    }

                }
            }

            foreach (var team in contacts.OfType<Team>())
            {
                team.Members = contacts.OfType<Person>().Where((c) =>
                {
                    return c.TeamId == team.ID;
                }).ToList();
            }
        }
        #endregion

        #region Search

        /// <summary>
        /// Maps each stored contact group name to its position. Dictionary.Add throws if two groups
        /// share a name. The two fixed groups are added only when absent, with indexes 1 and 2 that
        /// may repeat an index already used. Example: stored ["Teams (T3)"] gives {"Teams (T3)":0,
        /// "Employees":1}.
        /// </summary>
        public Dictionary<string, int> GetContactGroupsOrdered()
        {
            var groupOrder = new Dictionary<string, int>();

            var contactGroups = Database.GetContactGroups();

            for (int i = 0; i < contactGroups.Count; i++)
            {
                groupOrder.Add(contactGroups[i].Value, i);
            }

            if (!groupOrder.ContainsKey("Employees"))
            {
                groupOrder.Add("Employees", 1);
            }

            if (!groupOrder.ContainsKey("Teams (T3)"))
            {
                groupOrder.Add("Teams (T3)", 2);
            }

            return groupOrder;
        }

        public async Task<PhoneBookSummary> SearchContacts(string searchText)
        {
            //Log search text 
            DependencyService.Get<IAnalyticsService>()?.TrackEvent("PhoneBook", "SearchAll", searchText);

            // Try live server first, then fall back to local db
            PhoneBookSummary result = null;
            // This flag turns false once the server answers the search. Having no usable network,
            // or a failed request, leads to the offline prompt.
            bool serverSearchFailed = true;

            // The query asks the server for 20 results, and a successful payload is also cached in
            // the local database.
            if (CheckNetworkStatus(DataUsageCategory.Contacts))
            {
                var data = new Dictionary<string, string>
                {
                    { "query", searchText },
                    { "count", "20"},
                };
                var response = await Execute<PhoneBookSummary>("Contacts/Search", HttpMethod.Get, data);

                serverSearchFailed = !response.Success;
                if (response.Success)
                {
                    // Cache results
                    result = response.Payload;

                    Database.AddSummaryToLocalDb(result);
                }
            }

            if (serverSearchFailed)
            {
                // no network or server access
                bool offlineSearch = await Application.Current.MainPage.DisplayAlert("Offline Search", "It looks like your offline, or perhaps your settings restrict mobile data usage.\r\n\r\nCached data will be searched and may produce partial results.  Is that ok?", "Yes", "No");

                if (offlineSearch)
                {
                    // The local search runs on the thread pool, and the totals are taken from the
                    // counts found locally.
                    result = await Task.Run(() =>
                    {
                        var foundPeople = Database.SearchPeople(searchText);
                        var foundTeams = Database.SearchTeams(searchText);

                        return new PhoneBookSummary() { People = foundPeople, Teams = foundTeams, TotalPeople = foundPeople.Count, TotalTeams = foundTeams.Count };
                    });
                }
            }

            // A declined offline search returns an empty summary instead of null.
            if (result == null)
            {
                result = new PhoneBookSummary();
                result.Teams = new List<Team>();
                result.People = new List<Person>();
            }
            else
            {
                // Teams come first in the union, which uses default equality; relinking then
                // attaches team objects and member lists across the results.
                var all = result.Teams.OfType<ContactBase>().Union(result.People);
                ReconnectPeopleWithTeams(all);
            }

            return result;
        }

        public bool FirstRun()
        {
            // A missing setting counts as first run; the comparison is exact, so "true" in lower
            // case counts as not first run.
            return Database.LoadSetting(SettingsKeys.FirstRun, "True") == "True";
        }
        #endregion

        #region Alerts

        /// <summary>
        /// Returns server alerts, which are also cached, when the network check allows and the
        /// request succeeds; otherwise it returns cached alerts. In both cases
        /// App.Instance.UnreadAlertCount is set from the alerts flagged IsNew.
        /// </summary>
        public async Task<List<Alert>> GetAlerts()
        {
            List<Alert> alerts = null;

            if (CheckNetworkStatus(DataUsageCategory.Alerts))
            {
                var result = await Execute<List<Alert>>("Alerts/Get", HttpMethod.Get);

                if (result.Success)
                {
                    Database.SaveAlerts(result.Payload);
                    alerts = result.Payload;
                }
                else
                {
                    alerts = Database.GetAlerts();
                }
            }
            else
            {
                alerts = Database.GetAlerts();
            }

            App.Instance.UnreadAlertCount = alerts.Count(a => a.IsNew);

            return alerts;
        }

        private async Task<bool> SendAlertRead(long alertId)
        {
            var data = new Dictionary<string, string>();
            data.Add("alertId", alertId.ToString());

            // Update on server
            var result = await Execute<bool>("Alerts/MarkAsRead", HttpMethod.Put, data);

            return result.Success;
        }

        /// <summary>
        /// The alert is saved locally first; an unsent read is queued and retried by
        /// BackgroundQueueUpload.
        /// </summary>
        public async Task ReadAlert(Alert alert)
        {
            // Save local db
            Database.SaveAlert(alert);

            if (CheckNetworkStatus(DataUsageCategory.Alerts))
            {
                if (!await SendAlertRead(alert.ID))
                {
                    Database.QueueReadAlert(alert);
                }
            }
            else
            {
                Database.QueueReadAlert(alert);
            }
        }

        #endregion

        #region News

        /// <summary>
        /// Server stories are cached and returned when allowed and successful; otherwise cached
        /// stories are returned.
        /// </summary>
        public async Task<List<Story>> GetNewsStories()
        {
            if (CheckNetworkStatus(DataUsageCategory.News))
            {
                var result = await Execute<List<Story>>("News/Get", HttpMethod.Get);

                if (result.Success)
                {
                    Database.SaveNewsArticles(result.Payload);
                    return result.Payload;
                }
                else
                {
                    return Database.GetStories();
                }
            }
            else
            {
                return Database.GetStories();
            }
        }

        /// <summary>
        /// Saves the story locally and reports a single read. It returns the server's payload on
        /// success and null when the read is queued.
        /// </summary>
        public async Task<long?> ReadStory(Story story)
        {
            long? remoteId = null;

            Database.SaveStory(story);

            if (CheckNetworkStatus(DataUsageCategory.News))
            {
                var response = await SendReadStory(story.ID, 1);

                if (response.Success)
                {
                    remoteId = response.Payload;
                }
                else
                {
                    Database.QueueReadStory(story.ID);
                }
            }
            else
            {
                Database.QueueReadStory(story.ID);
            }
            return remoteId;
        }

        /// <summary>
        /// The whole response is returned, because ReadStory needs the payload and the queue upload
        /// needs Success.
        /// </summary>
        private async Task<ApiResponse<long>> SendReadStory(long storyId, int numberOfReads)
        {
            var data = new Dictionary<string, string>();
            data.Add("newsId", storyId.ToString());
            data.Add("count", numberOfReads.ToString());

            // Update on server
            return await Execute<long>("News/MarkAsRead", HttpMethod.Put, data);
        }
        #endregion

        #region Email

        /// <summary>
        /// Recipient and subject go in the data dictionary, while the body is passed to Execute as
        /// a separate argument.
        /// </summary>
        public async Task<ApiResponse<bool>> SendEmail(string to, string subject, string body)
        {
            var data = new Dictionary<string, string>()
            {
                { "to" ,to },
                { "subject", subject },
            };

            // Update on server
            return await Execute<bool>("Email/SendEmail", HttpMethod.Post, data, body);
        }

        #endregion

        #region Device Registration for Push Notifications

        /// <summary>
        /// The response payload type is unused; only Success matters. The failure alert is shown
        /// only when the app and its current page exist.
        /// </summary>
        public async Task RegisterDevice(string deviceId, string deviceToken, NotificationPlatform platform)
        {
            var data = new Dictionary<string, string>();

            data.Add("deviceId", deviceId);
            data.Add("deviceToken", deviceToken);
            data.Add("platform", platform.ToString());

            // Update on server
            var result = await Execute<PhoneBookSummary>("Device/RegisterDevice", HttpMethod.Put, data);

            if (!result.Success && App.Instance != null && App.Instance.CurrentPage != null)
            {
                await Application.Current.MainPage.DisplayAlert("Device Registration", "Device registration failed and you will not receive any alert notifications.  We will try again next time you start the app.", "OK");
            }
        }


        #endregion

        #region Html Content

        /// <summary>
        /// Uses the News category's mobile-data rule. Blank server content is not cached; it falls
        /// back to the cached HTML, then to built-in HTML when the cache is blank.
        /// </summary>
        public async Task<string> GetITOperatingHours()
        {
            if (CheckNetworkStatus(DataUsageCategory.News))
            {
                var result = await Execute<string>("Html/GetITOperatingHours", HttpMethod.Get);

                if (result.Success && !string.IsNullOrWhiteSpace(result.Payload))
                {
                    Database.SaveHtml("ITOperatingHours", result.Payload);
                    return result.Payload;
                }
            }

            var cached = Database.GetHtml("ITOperatingHours");

            if (string.IsNullOrWhiteSpace(cached))
            {
                return "<h1>VellaZo Technology IT Chat</h1> <h2>Hours of operation:</h2> <h2>Monday - Friday 8.30am - 5.30pm (AEST)</h2> <p><em>*Please ensure you leave your Directory App open while chatting to ensure your session stays open* </em></p>";
            }
            else
            {
                return cached;
            }
        }
        #endregion
    }
}
