/*
 * Keeps the phone book's local data in JSON text files, read and written through the platform's
 * ISaveAndLoad service, and hands it to the rest of the app as model objects. People and teams are
 * held as raw JArray caches that are searched, edited in place and written back whole, with Person
 * and Team objects built from the tokens on each read. Stories, alerts, recent people and teams,
 * and cached HTML are deserialised lazily on first use, while settings and the offline queue are
 * read eagerly when an instance is constructed. Most save methods change the in-memory collection
 * and then rewrite its whole file; the Dequeue methods and the favourite-set methods change memory
 * only. A static lock guards the first load of the JArrays and several of the save paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VellaZo.PhoneBook.Data.Models.News;
using System.Threading.Tasks;
using VellaZo.PhoneBook.Data.Models.Contacts;
using Procurios.Public;
using VellaZo.PhoneBook.Data.Models.Alerts;
using VellaZo.PhoneBook.Data.Models.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VellaZo.PhoneBook.Services;
using Xamarin;
using Xamarin.Forms;
using VellaZo.PhoneBook.Utils;

namespace VellaZo.PhoneBook.Data
{
    class PhoneBookJArrayDb
    {
        /// <summary>
        /// Static, so it is shared by every instance: the double-checked JArray loads and the
        /// locked save and settings methods of all instances wait on this one object.
        /// </summary>
        private static object _lock = new object();
        private Lazy<PhoneBookJArrayDb> mDatabase = new Lazy<PhoneBookJArrayDb>(() => new PhoneBookJArrayDb(), true);

        /// <summary>
        /// File names passed to ISaveAndLoad, one JSON file per collection; renaming one leaves the
        /// data saved under the old name unread.
        /// </summary>
        private const string _htmlsFile = "htmls.json";
        private const string _peopleFile = "people.json";
        private const string _teamsFile = "teams.json";
        private const string _recentPeopleFile = "recentPeople.json";
        private const string _recentTeamsFile = "recentTeams.json";
        private const string _newsFile = "news.json";
        private const string _alertsFile = "alerts.json";
        private const string _settingFile = "settings.json";
        private const string _offlineQueueFile = "offlineQueue.json";

        /// <summary>
        /// Set in Init and not null afterwards, because an empty file or JSON null falls back to an
        /// empty list.
        /// </summary>
        private List<Setting> Settings;
        /// <summary>
        /// Pending changes kept across restarts in their own file; the Queue methods save it after
        /// each addition.
        /// </summary>
        private OfflineQueue OfflineQueue;
        private PhoneBookJArrayDb Database
        {
            get
            {
                return mDatabase.Value;
            }
        }

        /// <summary>
        /// The factory runs on the first read of Stories, and with isThreadSafe true only one
        /// thread runs it while the others wait for the same list. A field initializer cannot refer
        /// to the instance, so it cannot use _file and asks DependencyService itself. Null or empty
        /// text gives an empty list. If deserializing throws, Lazy keeps that exception and
        /// rethrows it on every later access.
        /// </summary>
        private Lazy<List<Story>> _stories = new Lazy<List<Story>>(() =>
        {
            ISaveAndLoad iSaveLoad = DependencyService.Get<ISaveAndLoad>();

            using (Tracer trace = new Tracer("Load News Json"))
            {
                trace.RecordStep("Loading file {0}", _newsFile);
                var json = iSaveLoad.LoadText(_newsFile);
                trace.RecordStep("Loading file Done.", _newsFile);
                List<Story> ret = null;
                if (!string.IsNullOrEmpty(json))
                {
                    trace.RecordStep("Deserialize {0} bytes", json.Length);
                    ret = JsonConvert.DeserializeObject<List<Story>>(json);
                    trace.RecordStep("Deserialize done.", _newsFile);
                }
                else
                {
                    ret = new List<Story>();
                }
                return ret;
            }
        }, true);

        /// <summary>
        /// Loaded the same way as _stories, for the list of recently contacted people.
        /// </summary>
        private Lazy<List<Person>> _recentPeople = new Lazy<List<Person>>(() =>
        {
            ISaveAndLoad iSaveLoad = DependencyService.Get<ISaveAndLoad>();
            using (Tracer trace = new Tracer("Load recent people Json"))
            {
                trace.RecordStep("Loading file {0}", _recentPeopleFile);
                var json = iSaveLoad.LoadText(_recentPeopleFile);
                trace.RecordStep("Loading file Done.", _recentPeopleFile);
                List<Person> ret = null;
                if (!string.IsNullOrEmpty(json))
                {
                    trace.RecordStep("Deserialize {0} bytes", json.Length);
                    ret = JsonConvert.DeserializeObject<List<Person>>(json);
                    trace.RecordStep("Deserialize done.", _recentPeopleFile);
                }
                else
                {
                    ret = new List<Person>();
                }
                return ret;
            }
        }, true);

        /// <summary>
        /// Loaded the same way as _stories, for recently contacted teams.
        /// </summary>
        private Lazy<List<Team>> _recentTeams = new Lazy<List<Team>>(() =>
        {
            ISaveAndLoad iSaveLoad = DependencyService.Get<ISaveAndLoad>();
            using (Tracer trace = new Tracer("Load recent teams Json"))
            {
                trace.RecordStep("Loading file {0}", _recentTeamsFile);
                var json = iSaveLoad.LoadText(_recentTeamsFile);
                trace.RecordStep("Loading file Done.", _recentTeamsFile);
                List<Team> ret = null;
                if (!string.IsNullOrEmpty(json))
                {
                    trace.RecordStep("Deserialize {0} bytes", json.Length);
                    ret = JsonConvert.DeserializeObject<List<Team>>(json);
                    trace.RecordStep("Deserialize done.", _recentTeamsFile);
                }
                else
                {
                    ret = new List<Team>();
                }
                return ret;
            }
        }, true);

        /// <summary>
        /// Loaded the same way as _stories, for alerts.
        /// </summary>
        private Lazy<List<Alert>> _alerts = new Lazy<List<Alert>>(() =>
        {
            ISaveAndLoad iSaveLoad = DependencyService.Get<ISaveAndLoad>();
            using (Tracer trace = new Tracer("Load alerts Json"))
            {
                trace.RecordStep("Loading file {0}", _alertsFile);
                var json = iSaveLoad.LoadText(_alertsFile);
                trace.RecordStep("Loading file Done.", _alertsFile);
                List<Alert> ret = null;
                if (!string.IsNullOrEmpty(json))
                {
                    trace.RecordStep("Deserialize {0} bytes", json.Length);
                    ret = JsonConvert.DeserializeObject<List<Alert>>(json);
                    trace.RecordStep("Deserialize done.", _alertsFile);
                }
                else
                {
                    ret = new List<Alert>();
                }
                return ret;
            }
        }, true);

        /// <summary>
        /// These getters return the cached list itself, not a copy, so edits made through them
        /// change what later saves write.
        /// </summary>
        private List<Story> Stories
        {
            get
            {
                return _stories.Value;
            }
        }

        private List<Person> RecentPeople
        {
            get
            {
                return _recentPeople.Value;
            }
        }

        private List<Team> RecentTeams
        {
            get
            {
                return _recentTeams.Value;
            }
        }

        private List<Alert> Alerts
        {
            get
            {
                return _alerts.Value;
            }
        }

        JArray __peopleJ;
        /// <summary>
        /// Loaded once under _lock with a double check. The array is then the live cache that
        /// favourite and summary updates edit and write back. SavePeople sets it back to null, so the
        /// file it writes is read on the next use.
        /// </summary>
        JArray _peopleJ { get { if (__peopleJ == null) { lock (_lock) { if (__peopleJ == null) { __peopleJ = LoadPeopleJ(_peopleFile); } } } return __peopleJ; } }
        /// <summary>
        /// Backing field for _teamsJ, loaded and reset in the same way as __peopleJ; SaveTeams sets
        /// it back to null.
        /// </summary>
        JArray __teamsJ;
        JArray _teamsJ { get { if (__teamsJ == null) { lock (_lock) { if (__teamsJ == null) { __teamsJ = LoadTeamsJ(_teamsFile); } } } return __teamsJ; } }

        /// <summary>
        /// An empty file gives an empty array, made by serialising an empty list to "[]" and
        /// parsing that. Any failure in reading or parsing is reported to Insights and also gives
        /// an empty array, so a corrupt file is treated as holding no people until a later write
        /// replaces it.
        /// </summary>
        private JArray LoadPeopleJ(string fromFile)
        {
            try
            {
                var json = _file.LoadText(fromFile);
                if (!string.IsNullOrEmpty(json))
                    return JArray.Parse(json);
                else
                    return JArray.Parse(JsonConvert.SerializeObject(new List<Person>()));
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
                return JArray.Parse(JsonConvert.SerializeObject(new List<Person>()));
            }
        }

        /// <summary>
        /// Here the file read is outside the try, so only a parse failure is reported and turned
        /// into an empty array. An exception from LoadText reaches whoever read _teamsJ and leaves
        /// __teamsJ null, so the next read tries again.
        /// </summary>
        private JArray LoadTeamsJ(string fromFile)
        {
            var json = _file.LoadText(fromFile);
            try
            {
                if (!string.IsNullOrEmpty(json))
                    return JArray.Parse(json);
                else
                    return JArray.Parse(JsonConvert.SerializeObject(new List<Team>()));
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
                return JArray.Parse(JsonConvert.SerializeObject(new List<Team>()));
            }
        }

        /// <summary>
        /// Set in Init. LoadJson, SaveJson, the JArray loads and the favourite and summary writes
        /// all go through it.
        /// </summary>
        ISaveAndLoad _file;

        public PhoneBookJArrayDb()
        {
            Init();
        }

        /// <summary>
        /// Must run before any member that uses _file, Settings or OfflineQueue; the constructor
        /// calls it. Calling it again reloads settings and queue from their files and drops
        /// in-memory changes not yet saved, such as defaults added by LoadSetting or items removed
        /// by the Dequeue methods.
        /// </summary>
        public void Init()
        {
            _file = DependencyService.Get<ISaveAndLoad>();

            // LoadJson returns null for an empty file or JSON null, and ?? then supplies an empty
            // object. A deserialization error is not caught and escapes from the constructor.
            Settings = this.LoadJson<List<Setting>>(_settingFile) ?? new List<Setting>();
            this.OfflineQueue = this.LoadJson<OfflineQueue>(_offlineQueueFile) ?? new OfflineQueue();
        }

        /// <summary>
        /// First and last names are joined with no space and compared upper-cased as a substring.
        /// For FirstName "Ann" and LastName "Lee" the key is "ANNLEE", so "nnle" matches but "Ann
        /// Lee" does not. Each match becomes a Person through GetPersonFromJToken, which throws on
        /// a malformed token and leaves Team unset.
        /// </summary>
        public List<Person> SearchPeople(string searchText)
        {
            return _peopleJ.Select(p => new { p, name = string.Format("{0}{1}", ParseString(p["FirstName"]), ParseString(p["LastName"])) })
                .Where(a => a.name.ToUpper().Contains(searchText.ToUpper()))
                .Select(a => GetPersonFromJToken(a.p))
                .ToList();
        }

        /// <summary>
        /// Matches the upper-cased Name as a substring, as SearchPeople does, and builds each match
        /// through GetTeamFromJToken.
        /// </summary>
        public List<Team> SearchTeams(string searchText)
        {
            if (_teamsJ == null)
                return new List<Team>();
            return _teamsJ.Select(p => new { p, name = ParseString(p["Name"]) })
                .Where(a => a.name.ToUpper().Contains(searchText.ToUpper()))
                .Select(a => GetTeamFromJToken(a.p))
                .ToList();
        }

        private async Task<List<Team>> LoadTeamsAsync(string fromFile)
        {
            return await Task.Run<List<Team>>(() =>
            {
                var json = _file.LoadText(fromFile);
                var rootObj = JSON.JsonDecode(json) as List<object>;
                var ret = new List<Team>();

                foreach (var obj in rootObj)
                {
                    try
                    {
                        var newTeam = new Team();
                        var objDict = obj as Dictionary<string, object>;
                        newTeam.Name = ParseString(objDict["Name"]);
                        newTeam.T3Code = ParseString(objDict["T3Code"]);
                        newTeam.ID = ParseLong(objDict["ID"].ToString());
                        newTeam.IsFavourite = ParseBool(objDict["IsFavourite"].ToString());
                        newTeam.IsActive = ParseBool(objDict["IsActive"].ToString());
                        newTeam.LastAccessed = ParseDateTime(objDict["LastAccessed"].ToString());

                        var contactMethodsObj = objDict["ContactMethods"] as List<object>;
                        newTeam.ContactMethods = new List<ContactMethod>();
                        foreach (var contactMethodObj in contactMethodsObj)
                        {
                            var contactMethodDict = contactMethodObj as Dictionary<string, object>;
                            var contactMethod = new ContactMethod();
                            contactMethod.Method = ParseString(contactMethodDict["Method"].ToString());
                            contactMethod.DisplayText = ParseString(contactMethodDict["DisplayText"].ToString());
                            contactMethod.Value = ParseString(contactMethodDict["Value"].ToString());
                            newTeam.ContactMethods.Add(contactMethod);
                        }
                        ret.Add(newTeam);
                    }
                    catch (Exception ex)
                    {
                        Insights.Report(ex);
                    }
                }
                return ret;
            });
        }

        /// <summary>
        /// A C# null and a value whose text is empty both become string.Empty, so callers never get
        /// null. A JToken goes through ToString, which gives the bare text for a JSON string and
        /// empty text for JSON null.
        /// </summary>
        private string ParseString(object v)
        {
            if (v == null || string.IsNullOrEmpty(v.ToString()))
                return string.Empty;
            return v.ToString();
        }

        /// <summary>
        /// This and the next two parsers throw ArgumentException on bad text, so one bad field
        /// aborts the whole object being built. DateTime.TryParse reads the text using the current
        /// culture.
        /// </summary>
        private DateTime ParseDateTime(string v)
        {
            DateTime ret;
            if (DateTime.TryParse(v, out ret))
            {
                return ret;
            }
            throw new ArgumentException("not a known DateTime value");
        }

        /// <summary>
        /// bool.TryParse ignores case, so both "True", as JToken.ToString writes it, and "true"
        /// parse; "1" does not.
        /// </summary>
        private bool ParseBool(string v)
        {
            bool ret;
            if (bool.TryParse(v, out ret))
            {
                return ret;
            }
            throw new ArgumentException("not a bool value");
        }

        private long ParseLong(string v)
        {
            long ret;
            if (long.TryParse(v, out ret))
            {
                return ret;
            }
            throw new ArgumentException("not a long value");
        }

        /// <summary>
        /// Null and text that is not a long both give null instead of throwing. AddSummaryToLocalDb
        /// detaches a person by writing an empty TeamId, and that empty TeamId reads back here as
        /// null.
        /// </summary>
        private long? ParseNullableLong(object v)
        {
            if (v == null)
                return null;

            long ret;
            if (long.TryParse(v.ToString(), out ret))
            {
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Returns default(T), which is null for the types loaded here, when the text is null or
        /// empty, and leaves the fallback to the caller. Deserialization errors are not caught.
        /// </summary>
        private T LoadJson<T>(string fromFile)
        {
            using (Tracer trace = new Tracer("LoadJson"))
            {
                trace.RecordStep("Loading file {0}", fromFile);
                var json = _file.LoadText(fromFile);
                trace.RecordStep("Loading file Done.", fromFile);
                T ret = default(T);
                if (!string.IsNullOrEmpty(json))
                {
                    trace.RecordStep("Deserialize {0} bytes", json.Length);
                    ret = JsonConvert.DeserializeObject<T>(json);
                    trace.RecordStep("Deserialize done.", fromFile);
                }
                return ret;
            }
        }

        /// <summary>
        /// Serialises without indentation and overwrites the whole file. The JArray writes
        /// elsewhere use JToken.ToString, which indents, so the people and teams files change
        /// layout depending on which path wrote them; both forms parse the same.
        /// </summary>
        private void SaveJson<T>(T entity, string toFile)
        {
            var json = JsonConvert.SerializeObject(entity, Formatting.None);
            _file.SaveText(toFile, json);
        }

        /// <summary>
        /// Hands out the cached list itself; SaveAlerts later refills this same instance.
        /// </summary>
        public List<Alert> GetAlerts()
        {
            return Alerts;
        }

        public List<Story> GetStories()
        {
            return Stories;
        }

        /// <summary>
        /// Refills the existing list instead of assigning a new one, because the Lazy value cannot
        /// be replaced; lists already returned by GetStories therefore show the new articles. The
        /// whole list is then written to the news file, all under _lock.
        /// </summary>
        public void SaveNewsArticles(List<Story> stories)
        {
            lock (_lock)
            {
                Stories.Clear();
                foreach (var s in stories)
                {
                    Stories.Add(s);
                }
                SaveJson(Stories, _newsFile);
            }
        }

        /// <summary>
        /// Adds the story only when no stored story has the same ID. An existing story is kept
        /// unchanged rather than replaced, and the file is rewritten in both cases.
        /// </summary>
        public void SaveStory(Story story)
        {
            lock (_lock)
            {
                if (Stories.FirstOrDefault(s2 => s2.ID == story.ID) == null)
                    Stories.Add(story);
                SaveJson(Stories, _newsFile);
            }
        }

        /// <summary>
        /// Uses the same refill-then-save pattern as SaveNewsArticles, for alerts.
        /// </summary>
        public void SaveAlerts(List<Alert> alerts)
        {
            lock (_lock)
            {
                Alerts.Clear();
                foreach (var s in alerts)
                {
                    Alerts.Add(s);
                }
                SaveJson(Alerts, _alertsFile);
            }
        }

        /// <summary>
        /// Works like SaveStory: a story with a known ID is ignored and the stored alert is left as
        /// it is.
        /// </summary>
        public void SaveAlert(Alert alert)
        {
            lock (_lock)
            {
                if (Alerts.FirstOrDefault(s2 => s2.ID == alert.ID) == null)
                    Alerts.Add(alert);
                SaveJson(Alerts, _alertsFile);
            }
        }

        /// <summary>
        /// The lock covers only fetching the reference, which also runs the Lazy load on the first
        /// call. The returned list is the live one, and AddPersonToRecentContacts and
        /// UpdateRecentItems change it without taking the lock.
        /// </summary>
        public List<Person> GetRecentPeople()
        {
            lock (_lock)
            {
                return RecentPeople;
            }
        }

        /// <summary>
        /// Compares each TeamId as text with the ID as text, so a person whose TeamId is empty, as
        /// after a detach in AddSummaryToLocalDb, never matches. A null teamId gives an empty list.
        /// </summary>
        public List<Person> GetTeamMembers(long? teamId)
        {
            var ret = new List<Person>();
            if (teamId.HasValue)
            {
                foreach (var personJ in _peopleJ.Where(p => p["TeamId"].ToString() == teamId.Value.ToString()))
                {
                    ret.Add(GetPersonFromJToken(personJ));
                }

                return ret;
            }
            return ret;
        }

        public List<Team> GetRecentTeams()
        {
            lock (_lock)
            {
                return RecentTeams;
            }
        }

        /// <summary>
        /// Appends a team only when its ID is not in the list yet, and saves only then, so repeated
        /// calls for one team do nothing. The object stored is the one passed in.
        /// </summary>
        public void AddTeamToRecentContacts(Team recent)
        {
            if (RecentTeams.FirstOrDefault(t => t.ID == recent.ID) == null)
            {
                RecentTeams.Add(recent);
                SaveRecentTeams();
            }
        }

        /// <summary>
        /// When the person is new to the list, their Team, if set, is added to the recent teams as
        /// well. A person already in the list causes no change, so their team is not re-added
        /// either.
        /// </summary>
        public void AddPersonToRecentContacts(Person recent)
        {
            if (RecentPeople.FirstOrDefault(t => t.ID == recent.ID) == null)
            {
                RecentPeople.Add(recent);
                SaveRecentPeople();
                if (recent.Team != null)
                    AddTeamToRecentContacts(recent.Team);
            }
        }

        /// <summary>
        /// Replaces the whole recent list with items, in their given order, and rewrites the file.
        /// Unlike AddPersonToRecentContacts, it removes no duplicates.
        /// </summary>
        public void UpdateRecentItems(IEnumerable<Person> items)
        {
            RecentPeople.Clear();
            foreach (var i in items)
            {
                RecentPeople.Add(i);
            }
            SaveRecentPeople();
        }

        /// <summary>
        /// Works like the Person overload, for recent teams.
        /// </summary>
        public void UpdateRecentItems(IEnumerable<Team> items)
        {
            RecentTeams.Clear();
            foreach (var i in items)
            {
                RecentTeams.Add(i);
            }
            SaveRecentTeams();
        }

        private void SaveRecentPeople()
        {
            SaveJson(RecentPeople, _recentPeopleFile);
        }

        private void SaveRecentTeams()
        {
            SaveJson(RecentTeams, _recentTeamsFile);
        }

        /// <summary>
        /// A missing name is added to Settings with defaultValue but not saved; it reaches the file
        /// with the next SaveSetting. After that the stored value wins over later defaults:
        /// LoadSetting("X", "a") returns "a", and a later LoadSetting("X", "b") still returns "a".
        /// </summary>
        public string LoadSetting(string name, string defaultValue = "")
        {
            lock (_lock)
            {
                var setting = Settings.FirstOrDefault(s => s.Name == name);
                if (setting == null)
                {
                    setting = new Setting();
                    setting.Name = name;
                    setting.Value = defaultValue;
                    Settings.Add(setting);
                }
                return setting.Value;
            }
        }

        /// <summary>
        /// Inserts or updates by name, then writes every setting to the settings file, including
        /// defaults that LoadSetting added.
        /// </summary>
        public void SaveSetting(string name, string value)
        {
            lock (_lock)
            {
                var setting = Settings.FirstOrDefault(s => s.Name == name);
                if (setting == null)
                {
                    setting = new Setting();
                    setting.Name = name;
                    setting.Value = value;
                    Settings.Add(setting);
                }
                else
                {
                    setting.Value = value;
                }
                SaveJson(Settings, _settingFile);
            }
        }

        /// <summary>
        /// Handles only Person and Team; any other ContactBase is ignored. The flag is set on the
        /// token in the cached array and the whole array is written back, so a contact that is not
        /// in the cache changes nothing. The (long) cast on ID throws if a token's ID is missing or
        /// not numeric.
        /// </summary>
        internal void UpdateFavourite(ContactBase c)
        {
            JToken jToken = null;
            if (c is Person)
            {
                jToken = _peopleJ.FirstOrDefault(j => ((long)j["ID"] == c.ID));
                if (jToken != null)
                {
                    jToken["IsFavourite"] = c.IsFavourite;

                    _file.SaveText(_peopleFile, _peopleJ.ToString());
                }
            }
            else if (c is Team)
            {
                jToken = _teamsJ.FirstOrDefault(j => ((long)j["ID"] == c.ID));
                if (jToken != null)
                {
                    jToken["IsFavourite"] = c.IsFavourite;
                    _file.SaveText(_teamsFile, _teamsJ.ToString());
                }
            }
        }

        /// <summary>
        /// Makes the given IDs the exact set of favourites: every team is cleared first, and then
        /// each listed ID that is found in the array is set. With favourites {1, 2} and teamIds {2,
        /// 3}, only 2 stays marked if no team 3 is cached. Only the cached array changes. The teams
        /// file gets these flags when another method writes the whole array, such as
        /// UpdateFavourite, and SaveTeams discards them.
        /// </summary>
        public void UpdateFavouriteTeams(long[] teamIds)
        {
            lock (_lock)
            {
                foreach (var j in _teamsJ)
                {
                    j["IsFavourite"] = false;
                }

                foreach (var id in teamIds)
                {
                    var team = this.GetTeam(id);
                    if (team != null)
                        team.IsFavourite = true;

                    var t = _teamsJ.FirstOrDefault(jt => (long)jt["ID"] == id);
                    if (t != null)
                    {
                        t["IsFavourite"] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Works like UpdateFavouriteTeams, for people: all flags are reset and then set for the
        /// given IDs, in memory only.
        /// </summary>
        public void UpdateFavouritePeople(long[] peopleIds)
        {
            lock (_lock)
            {
                foreach (var j in _peopleJ)
                {
                    j["IsFavourite"] = false;
                }

                foreach (var id in peopleIds)
                {
                    var person = this.GetPerson(id);
                    if (person != null)
                        person.IsFavourite = true;

                    var p = _peopleJ.FirstOrDefault(jt => (long)jt["ID"] == id);
                    if (p != null)
                    {
                        p["IsFavourite"] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the file and drops the loaded array, so the next use reads the new contents.
        /// </summary>
        public void SavePeople(List<Person> list)
        {
            this.SaveJson(list, _peopleFile);
            __peopleJ = null;
        }

        /// <summary>
        /// Works like SavePeople, for teams. Unsaved edits in the cached array, such as flags set
        /// by UpdateFavouriteTeams, are lost when the cache is dropped.
        /// </summary>
        public void SaveTeams(List<Team> list)
        {
            this.SaveJson(list, _teamsFile);
            __teamsJ = null;
        }

        /// <summary>
        /// Matches by the ID's text form and returns null when no team has it. If the matching
        /// token is malformed, GetTeamFromJToken throws, and unlike GetPerson this method does not
        /// catch it.
        /// </summary>
        public Team GetTeam(long id)
        {
            var match = _teamsJ.Where(tj => tj["ID"].ToString() == id.ToString()).FirstOrDefault();
            if (match != null)
            {
                return GetTeamFromJToken(match);
            }
            return null;
        }

        /// <summary>
        /// Picks settings whose name contains "ContactGroup-" and whose value is not empty, ordered
        /// by the integer after the first hyphen in the name. "ContactGroup-10" therefore comes
        /// after "ContactGroup-2", not before it as text order would put it. A name whose text
        /// after that hyphen is not an integer makes Convert.ToInt32 throw.
        /// </summary>
        public List<Setting> GetContactGroups()
        {
            return Settings.Where(s => s.Name.Contains("ContactGroup-") && !string.IsNullOrEmpty(s.Value)).OrderBy(s => Convert.ToInt32(s.Name.Substring(s.Name.IndexOf("-") + 1))).ToList();
        }

        /// <summary>
        /// Also loads the person's team when TeamId is set. Any exception, including one from a
        /// malformed token, is reported to Insights and gives null, so null means either not found
        /// or unreadable.
        /// </summary>
        public Person GetPerson(long id)
        {
            try
            {
                var match = _peopleJ.Where(pj => pj["ID"].ToString() == id.ToString()).FirstOrDefault();
                if (match != null)
                {
                    var person = GetPersonFromJToken(match);
                    if (person.TeamId.HasValue)
                        person.Team = this.GetTeam(person.TeamId.Value);
                    return person;
                }
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
            }
            return null;
        }

        /// <summary>
        /// Builds a new Person from the token. ID, IsFavourite, IsActive and LastAccessed are
        /// required, and a missing or unparseable one throws; text fields default to empty and
        /// TeamId to null. Team is not set here; GetPerson fills it.
        /// </summary>
        private Person GetPersonFromJToken(JToken person)
        {
            var ret = new Person();
            ret.T4Code = ParseString(person["T4Code"]);
            ret.FirstName = ParseString(person["FirstName"]);
            ret.LastName = ParseString(person["LastName"]);
            ret.Role = ParseString(person["Role"]);
            ret.TeamId = ParseNullableLong(person["TeamId"]);
            ret.ID = ParseLong(person["ID"].ToString());
            ret.IsFavourite = ParseBool(person["IsFavourite"].ToString());
            ret.IsActive = ParseBool(person["IsActive"].ToString());
            ret.LastAccessed = ParseDateTime(person["LastAccessed"].ToString());

            ret.ContactMethods = new List<ContactMethod>();
            // ContactMethods is turned back into JSON text and parsed again into a separate
            // JArray. Each element must be an object, or the JObject cast throws.
            foreach (JObject cm in JArray.Parse(person["ContactMethods"].ToString()))
            {
                var contactMethod = new ContactMethod();
                contactMethod.Method = ParseString(cm["Method"].ToString());
                contactMethod.DisplayText = ParseString(cm["DisplayText"].ToString());
                contactMethod.Value = ParseString(cm["Value"].ToString());
                ret.ContactMethods.Add(contactMethod);
            }

            return ret;
        }

        /// <summary>
        /// Merges a server summary into the cached arrays. People come first: a known person's
        /// token is replaced by the server copy, and unknown people are gathered in newPeople.
        /// Teams come next, so their membership checks already see the server's TeamId values. New
        /// teams and their unknown members are gathered, and for known teams, cached members
        /// missing from result.People are detached. At the end the gathered items are appended and
        /// each file is written once.
        /// </summary>
        internal void AddSummaryToLocalDb(PhoneBookSummary result)
        {
            var somethingNew = false;
            var somethingNewInTeams = false;
            var newPeople = new List<Person>();
            var newTeams = new List<Team>();

            foreach (var item in result.People)
            {
                var localPersonJ = _peopleJ.FirstOrDefault(j => (long)j["ID"] == item.ID);
                if (localPersonJ == null)
                {
                    newPeople.Add(item);
                    somethingNew = true;
                    continue;
                }
                else
                {
                    // The server Person is serialised and parsed, so the token carries the same
                    // field names that GetPersonFromJToken reads back. Replace swaps it into
                    // _peopleJ in place, and the people file is written once for each known
                    // person.
                    var serverPersonJ = JToken.Parse(JsonConvert.SerializeObject(item));
                    localPersonJ.Replace(serverPersonJ);
                    _file.SaveText(_peopleFile, _peopleJ.ToString());
                }
            }

            foreach (var item in result.Teams)
            {
                if (_teamsJ.FirstOrDefault(j => (long)j["ID"] == item.ID) == null)
                {
                    newTeams.Add(item);
                    if (item.Members != null && item.Members.Count > 0)
                    {
                        foreach (var p in item.Members)
                        {
                            // A member is added only if neither the cache nor newPeople already
                            // has that ID, so someone listed both in result.People and as a member
                            // is added once.
                            if (_peopleJ.FirstOrDefault(j => (long)j["ID"] == p.ID) == null && !newPeople.Any(x => x.ID == p.ID))
                            {
                                newPeople.Add(p);
                                somethingNew = true;
                            }
                        }
                    }
                    somethingNewInTeams = true;
                    continue;
                }
                else
                {
                    // A TeamId that is empty or not a number, such as the empty string written
                    // below, parses as 0 and matches only a team whose ID is 0. ToList fixes the
                    // set of tokens before the loop changes them.
                    var localTeamMembersJ = _peopleJ.Where(p => 
                    {
                        long teamId = 0;
                        long.TryParse(p["TeamId"].ToString(), out teamId);
                        return teamId == item.ID;
                    }).ToList();
                    for (int i = 0; i < localTeamMembersJ.Count(); i++)
                    {
                        var localTeamPersonJ = localTeamMembersJ.Skip(i).FirstOrDefault();
                        // A member absent from result.People gets an empty TeamId, which
                        // GetPersonFromJToken reads as no team and GetTeamMembers never matches.
                        // This sets somethingNew even when newPeople stays empty, so the final
                        // write still saves the detach.
                        if (localTeamPersonJ != null && !result.People.Any(x => x.ID == (long)localTeamPersonJ["ID"]))
                        {
                            localTeamPersonJ["TeamId"] = string.Empty;
                            somethingNew = true;
                        }
                    }
                }
            }

            if (somethingNew)
            {
                // Merge with default settings appends the new items to the end of the cached
                // array; the file is then written once with all the changes.
                var array = JArray.Parse(JsonConvert.SerializeObject(newPeople));
                _peopleJ.Merge(array);
                _file.SaveText(_peopleFile, _peopleJ.ToString());
                somethingNew = false;
            }

            if (somethingNewInTeams)
            {
                var array = JArray.Parse(JsonConvert.SerializeObject(newTeams));
                _teamsJ.Merge(array);
                _file.SaveText(_teamsFile, _teamsJ.ToString());
                somethingNewInTeams = false;
            }
        }
        /// <summary>
        /// Reads ID, IsActive and IsFavourite strictly, so a missing or bad value throws, and reads
        /// Name and T3Code leniently. LastAccessed and members are not set here. ContactMethods are
        /// parsed again from their JSON text, as in GetPersonFromJToken.
        /// </summary>
        private Team GetTeamFromJToken(JToken team)
        {
            var ret = new Team();
            ret.ID = ParseLong(team["ID"].ToString());
            ret.IsActive = ParseBool(team["IsActive"].ToString());
            ret.Name = ParseString(team["Name"]);
            ret.T3Code = ParseString(team["T3Code"]);
            ret.IsFavourite = ParseBool(team["IsFavourite"].ToString());

            ret.ContactMethods = new List<ContactMethod>();
            foreach (JObject cm in JArray.Parse(team["ContactMethods"].ToString()))
            {
                var contactMethod = new ContactMethod();
                contactMethod.Method = ParseString(cm["Method"].ToString());
                contactMethod.DisplayText = ParseString(cm["DisplayText"].ToString());
                contactMethod.Value = ParseString(cm["Value"].ToString());
                ret.ContactMethods.Add(contactMethod);
            }

            return ret;
        }

        /// <summary>
        /// A token whose IsFavourite is not a boolean is skipped rather than throwing, but building
        /// a matched token can still throw on its other fields.
        /// </summary>
        public List<Team> GetFavouriteTeams()
        {
            var ret = new List<Team>();
            if (_teamsJ != null)
            {
                foreach (var teamObj in _teamsJ)
                {
                    bool isFav = false;
                    if (bool.TryParse(teamObj["IsFavourite"].ToString(), out isFav))
                    {
                        if (isFav)
                        {
                            ret.Add(GetTeamFromJToken(teamObj));
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// A person must be active as well as favourite: IsFavourite and IsActive must both parse
        /// as true. A person with IsFavourite true and IsActive false is left out.
        /// </summary>
        public List<Person> GetFavouritePeople()
        {
            var ret = new List<Person>();
            if (_peopleJ != null)
            {
                foreach (var personObj in _peopleJ)
                {
                    bool isActive = false;
                    bool isFav = false;
                    if (bool.TryParse(personObj["IsFavourite"].ToString(), out isFav))
                    {
                        if (isFav)
                        {
                            if (bool.TryParse(personObj["IsActive"].ToString(), out isActive))
                            {
                                if (isActive)
                                {
                                    ret.Add(GetPersonFromJToken(personObj));
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the live queue; changes made through it reach the file only when
        /// SaveOfflineQueue runs.
        /// </summary>
        public OfflineQueue GetOfflineQueue()
        {
            return OfflineQueue;
        }

        public void SaveOfflineQueue()
        {
            SaveJson(OfflineQueue, _offlineQueueFile);
        }

        /// <summary>
        /// These getters hand out the queue's own collections, not copies.
        /// </summary>
        public List<ContactBase> GetQueuedRecentContacts()
        {
            return OfflineQueue.RecentContacts;
        }

        public List<ContactBase> GetQueuedFavouriteContacts()
        {
            return OfflineQueue.FavouriteContacts;
        }

        public List<long> GetQueuedReadAlerts()
        {
            return OfflineQueue.ReadAlerts;
        }

        public Dictionary<long, int> GetQueuedReadsPerStory()
        {
            return OfflineQueue.ReadStories;
        }

        /// <summary>
        /// A later value for a name overwrites the earlier one. The queue is saved at once.
        /// </summary>
        public void QueueSetting(string settingName, string value)
        {
            OfflineQueue.Settings[settingName] = value;
            SaveOfflineQueue();
        }

        /// <summary>
        /// Removes from memory only. None of the Dequeue methods saves, so a removal is lost on
        /// restart unless SaveOfflineQueue is called afterwards.
        /// </summary>
        public void DequeueSetting(string settingName)
        {
            if (OfflineQueue.Settings.ContainsKey(settingName))
                OfflineQueue.Settings.Remove(settingName);
        }

        /// <summary>
        /// A contact counts as already queued when an item has the same ID and the same runtime
        /// type, so a Person and a Team that share an ID are queued separately. The queue is saved
        /// only when something is added.
        /// </summary>
        public void QueueRecentContact(ContactBase c)
        {
            if (!OfflineQueue.RecentContacts.Any(oc => oc.ID == c.ID && oc.GetType() == c.GetType()))
            {
                OfflineQueue.RecentContacts.Add(c);
                SaveOfflineQueue();
            }
        }

        public void DequeueRecentContact(ContactBase c)
        {
            if (OfflineQueue.RecentContacts.Any(rc => rc.ID == c.ID && rc.GetType() == c.GetType()))
            {
                OfflineQueue.RecentContacts.Remove(c);
            }
        }

        /// <summary>
        /// Each alert ID is queued once; a repeat changes nothing and skips the save.
        /// </summary>
        public void QueueReadAlert(Alert alert)
        {
            if (!OfflineQueue.ReadAlerts.Contains(alert.ID))
            {
                OfflineQueue.ReadAlerts.Add(alert.ID);
                SaveOfflineQueue();
            }
        }

        public void DequeueReadAlert(long id)
        {
            if (OfflineQueue.ReadAlerts.Contains(id))
            {
                OfflineQueue.ReadAlerts.Remove(id);
            }
        }

        /// <summary>
        /// Counts reads per story rather than recording each once: the first call stores 1 and each
        /// later call adds 1, so three calls for story 7 leave {7: 3}. The queue is saved on every
        /// call.
        /// </summary>
        public void QueueReadStory(long storyId)
        {
            if (OfflineQueue.ReadStories.Keys.Any(s => s == storyId))
            {
                OfflineQueue.ReadStories[storyId]++;
            }
            else
            {
                OfflineQueue.ReadStories.Add(storyId, 1);
            }

            SaveOfflineQueue();
        }

        /// <summary>
        /// Removes the story's whole count, not a single read.
        /// </summary>
        public void DequeueReadStory(long storyId)
        {
            if (OfflineQueue.ReadStories.Keys.Any(rs => rs == storyId))
            {
                OfflineQueue.ReadStories.Remove(storyId);
            }
        }

        /// <summary>
        /// As QueueRecentContact: judged by ID and runtime type, and the queue is saved at once.
        /// </summary>
        public void QueueFavourite(ContactBase c)
        {
            if (!OfflineQueue.FavouriteContacts.Any(fc => fc.ID == c.ID && fc.GetType() == c.GetType()))
            {
                OfflineQueue.FavouriteContacts.Add(c);
                SaveOfflineQueue();
            }
        }

        public void DequeueFavourite(ContactBase c)
        {
            if (OfflineQueue.FavouriteContacts.Any(rc => rc.ID == c.ID && rc.GetType() == c.GetType()))
            {
                OfflineQueue.FavouriteContacts.Remove(c);
            }
        }

        #region Htmls cache - for HTML contents provided by external interfaces

        /// <summary>
        /// Keyed store of HTML text in its own file. Unlike the other lazy loads, a deserialization
        /// error is swallowed here and gives an empty dictionary, so the next SaveHtml overwrites a
        /// corrupt file.
        /// </summary>
        private Lazy<Dictionary<string, string>> _htmls = new Lazy<Dictionary<string, string>>(() =>
        {
            ISaveAndLoad iSaveLoad = DependencyService.Get<ISaveAndLoad>();
            using (Tracer trace = new Tracer("Load HTMLs Json"))
            {
                trace.RecordStep("Loading file {0}", _htmlsFile);
                var json = iSaveLoad.LoadText(_htmlsFile);
                trace.RecordStep("Loading file Done.", _htmlsFile);
                Dictionary<string, string> ret = null;
                if (!string.IsNullOrEmpty(json))
                {
                    trace.RecordStep("Deserialize {0} bytes", json.Length);
                    try
                    {
                        ret = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                    }
                    catch { ret = new Dictionary<string, string>(); }
                    trace.RecordStep("Deserialize done.", _htmlsFile);
                }
                else
                {
                    ret = new Dictionary<string, string>();
                }
                return ret;
            }
        }, true);
        private Dictionary<string, string> Htmls { get { return _htmls.Value; } }

        /// <summary>
        /// Returns null for a key that is not stored.
        /// </summary>
        public string GetHtml(string key)
        {
            string ret = null;
            Htmls.TryGetValue(key, out ret);
            return ret;
        }

        /// <summary>
        /// Adds or overwrites the entry, then writes the whole dictionary to the file. It fetches
        /// ISaveAndLoad itself rather than using _file.
        /// </summary>
        public void SaveHtml(string key, string value)
        {
            Htmls[key] = value;
            var json = JsonConvert.SerializeObject(Htmls);
            DependencyService.Get<ISaveAndLoad>().SaveText(_htmlsFile, json);
        }

        #endregion
    }

}
