// Stands in for the app's server (https://portal.example/umbraco/api/), which can't be had here:
// the work behind each route the app calls. Every answer is the client's ApiResponse<T> JSON.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using VellaZo.PhoneBook.Data.Models.Contacts;
using VellaZo.PhoneBook.Data.Models.Settings;
using VellaZo.PhoneBook.Models.AppManagement;
using VellaZo.PhoneBook.Models.Auth;

namespace VellaZo.PhoneBook.Server;

/// <summary>The client's ApiResponse&lt;T&gt;: {"Success":true,"Payload":...} or with an "Error" (and, when it
/// failed, the same message as its FaultInfo).</summary>
public class ApiReply
{
    public bool Success { get; set; }
    public object Payload { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string Error { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public object FaultInfo { get; set; }
}

/// <summary>One request: its query, body, the signed-in user (or null) and the server's state.</summary>
public record Call(IQueryCollection Query, string Body, User User, Store S, ServerHost Host)
{
    public string Q(string name) => Query[name].FirstOrDefault();

    public string Required(string name) =>
        string.IsNullOrWhiteSpace(Q(name)) ? throw new ArgumentException($"'{name}' is required.") : Q(name);

    public long Id(string name) =>
        long.TryParse(Q(name), out var v) ? v : throw new ArgumentException($"'{name}' must be a number.");

    public T BodyAs<T>() where T : new() =>
        string.IsNullOrWhiteSpace(Body) ? new T() : JsonConvert.DeserializeObject<T>(Body, ReadJson) ?? new T();

    /// <summary>A body that is a JSON string (as the client sends a PIN or a mail body), else the raw text.</summary>
    public string BodyText()
    {
        if (string.IsNullOrWhiteSpace(Body)) return Body;
        try { return JsonConvert.DeserializeObject<JToken>(Body, ReadJson) is JValue v ? v.ToString(CultureInfo.InvariantCulture) : Body; }
        catch (JsonException) { return Body; }
    }

    static readonly JsonSerializerSettings ReadJson = new() { DateParseHandling = DateParseHandling.None };
}

/// <summary>The body of the password and PIN routes (the client's Passwords).</summary>
public class Passwords
{
    public string Pwd { get; set; }
    public string NewPwd { get; set; }
    public List<AnswerIn> Answers { get; set; } = new();
    public class AnswerIn { public int ChallengeId { get; set; } public string StringAnswer { get; set; } public string DateAnswer { get; set; } }
}

public record Route(string Method, bool NeedsUser, Func<Call, ApiReply> Handle);

public static class Api
{
    public static readonly JsonSerializerSettings Json = new() { Converters = { new StringEnumConverter() } };
    const int MaxPinFailures = 3;

    public static readonly Dictionary<string, Route> Routes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Auth/CheckAuthenticated"] = new("POST", false, CheckAuthenticated),
        ["Auth/GetQuestions"] = new("GET", false, GetQuestions),
        ["Auth/UpdatePassword"] = new("PUT", false, UpdatePassword),
        ["Auth/UpdatePasswordWithChallenge"] = new("PUT", false, UpdatePasswordWithChallenge),
        ["Auth/HasPin"] = new("GET", true, c => Ok(c.User.Pin != null)),
        ["Auth/IsActive"] = new("GET", true, c => c.User.Active ? Ok(true) : Fail("This account is not active.", false)),
        ["Auth/CheckPin"] = new("POST", true, CheckPin),
        ["Auth/UpdatePin"] = new("POST", true, UpdatePin),
        ["Settings/GetSettings"] = new("GET", true, GetSettings),
        ["Settings/SaveSetting"] = new("PUT", true, SaveSetting),
        ["AppManagement/GetApps"] = new("GET", true, GetApps),
        ["Contacts/Search"] = new("GET", true, Search),
        ["Contacts/SetFavouritePerson"] = new("POST", true, c => SetFavourite(c, "personId", c.User.FavouritePeople, c.S.People.Select(p => p.ID))),
        ["Contacts/SetFavouriteTeam"] = new("POST", true, c => SetFavourite(c, "teamId", c.User.FavouriteTeams, c.S.Teams.Select(t => t.ID))),
        ["Contacts/SetRecentPerson"] = new("POST", true, c => SetRecent(c, "personId", c.User.RecentPeople, c.S.People.Select(p => p.ID))),
        ["Contacts/SetRecentTeam"] = new("POST", true, c => SetRecent(c, "teamId", c.User.RecentTeams, c.S.Teams.Select(t => t.ID))),
        ["Contacts/GetCurrentUserInfo"] = new("GET", true, GetCurrentUserInfo),
        ["News/Get"] = new("GET", true, GetNews),
        ["News/MarkAsRead"] = new("PUT", true, MarkNewsRead),
        ["Alerts/Get"] = new("GET", true, GetAlerts),
        ["Alerts/MarkAsRead"] = new("PUT", true, MarkAlertRead),
        ["Email/SendEmail"] = new("POST", true, SendEmail),
        ["Device/RegisterDevice"] = new("PUT", true, RegisterDevice),
        ["Html/GetITOperatingHours"] = new("GET", true, c => Ok(c.S.ITOperatingHours)),
    };

    public static ApiReply Ok(object payload) => new() { Success = true, Payload = payload };
    public static ApiReply Fail(string error, object payload = null) => new() { Success = false, Payload = payload, Error = error, FaultInfo = new { Message = error } };
    /// <summary>A call that worked but whose outcome is a refusal (wrong password or PIN, lock).</summary>
    static ApiReply Refused(object payload, string error) => new() { Success = true, Payload = payload, Error = error };

    // ---- Auth

    static ApiReply CheckAuthenticated(Call c)
    {
        var u = c.S.FindUser(c.Q("emailId"));
        var pwd = c.BodyAs<Passwords>().Pwd;
        if (u == null || pwd != u.Password)
            return Refused(new { Result = "Failure", Token = (string)null }, "Incorrect email or password.");
        if (!u.Active)
            return Refused(new { Result = "Failure", Token = (string)null }, "This account is not active.");
        return Ok(new { Result = "Success", Token = c.S.NewToken(u) });
    }

    static ApiReply GetQuestions(Call c)
    {
        var u = c.S.FindUser(c.Required("email"));
        if (u == null) return Fail("Unknown email address.");
        return Ok(u.Questions.Select(q => new Challenge { Id = q.Id, Question = q.Question, Type = q.Type }).ToList());
    }

    static ApiReply UpdatePassword(Call c)
    {
        var u = c.S.FindUser(c.Required("email"));
        var body = c.BodyAs<Passwords>();
        if (u == null || body.Pwd != u.Password) return Fail("The current password is incorrect.");
        return SetPassword(c, u, body.NewPwd);
    }

    static ApiReply UpdatePasswordWithChallenge(Call c)
    {
        var u = c.S.FindUser(c.Required("email"));
        if (u == null) return Fail("Unknown email address.");
        var answers = c.BodyAs<Passwords>().Answers ?? new();
        foreach (var q in u.Questions)
        {
            var a = answers.FirstOrDefault(x => x.ChallengeId == q.Id);
            if (a == null || !IsCorrect(q, a)) return Fail("One or more answers are incorrect.");
        }
        var reply = SetPassword(c, u, c.BodyAs<Passwords>().NewPwd);
        if (reply.Success) { u.Locked = false; u.FailedPins = 0; }
        return reply;
    }

    static bool IsCorrect(SecurityQuestion q, Passwords.AnswerIn a)
    {
        if (q.Type == ChallengeAnswerType.STRING)
            return string.Equals(a.StringAnswer?.Trim(), q.Answer?.Trim(), StringComparison.OrdinalIgnoreCase);
        // DATE: by date only, as the user picked it (the clock date of the sent value, whatever its offset)
        return DateTimeOffset.TryParse(a.DateAnswer, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d)
            && d.Date == DateTime.ParseExact(q.Answer, "yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    static ApiReply SetPassword(Call c, User u, string newPwd)
    {
        if (!u.Active) return Fail("This account is not active.");
        if (string.IsNullOrWhiteSpace(newPwd)) return Fail("A new password is required.");
        u.Password = newPwd;
        return Ok(c.S.NewToken(u));
    }

    static ApiReply CheckPin(Call c)
    {
        var u = c.User;
        const string lockedText = "Too many wrong PINs: the account is locked. Reset your password with your security questions.";
        if (u.Locked) return Refused("Locked", lockedText);
        if (u.Pin == null) return Refused("Failure", "No PIN has been set.");
        if (c.BodyText() == u.Pin) { u.FailedPins = 0; return Ok("Success"); }
        if (++u.FailedPins >= MaxPinFailures) { u.Locked = true; return Refused("Locked", lockedText); }
        return Refused("Failure", $"Wrong PIN. {MaxPinFailures - u.FailedPins} attempt(s) left.");
    }

    static ApiReply UpdatePin(Call c)
    {
        var u = c.User;
        var body = c.BodyAs<Passwords>();
        if (u.Locked) return Fail("The account is locked. Reset your password with your security questions.", false);
        if (u.Pin != null && body.Pwd != u.Pin) return Fail("The old PIN is wrong.", false);
        if (body.NewPwd == null || body.NewPwd.Length < 4 || !body.NewPwd.All(char.IsAsciiDigit))
            return Fail("The PIN must be 4 or more digits.", false);
        u.Pin = body.NewPwd;
        u.FailedPins = 0;
        return Ok(true);
    }

    // ---- Settings, apps

    static ApiReply GetSettings(Call c) =>
        Ok(c.S.DefaultSettings.Concat(c.User.Settings).GroupBy(kv => kv.Key)
            .Select(g => new Setting { Name = g.Key, Value = g.Last().Value }).ToList());

    static ApiReply SaveSetting(Call c)
    {
        c.User.Settings[c.Required("name")] = c.Q("value") ?? "";
        return Ok(true);
    }

    static ApiReply GetApps(Call c)
    {
        var ios = string.Equals(c.Q("platform"), "iOS", StringComparison.OrdinalIgnoreCase);
        // An app tile is offered only where it can be launched or installed on the platform asked for.
        return Ok(c.S.Apps.Where(a => a.AppType != ApplicationType.App
            || (ios ? (a.LaunchUrliOS ?? a.InstallUrliOS) != null : (a.AndroidPackageName ?? a.InstallUrlAndroid) != null)).ToList());
    }

    // ---- Contacts

    static ApiReply Search(Call c)
    {
        var words = (c.Q("query") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var count = int.TryParse(c.Q("count"), out var n) && n >= 0 ? n : 20;
        bool Matches(string text) => words.All(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));
        var teams = c.S.Teams.Where(t => t.IsActive && Matches($"{t.Name} {t.T3Code}")).OrderBy(t => t.Name).ToList();
        // People found by name, and the members of the teams found: the app counts the name matches
        // among them ("(n of total)") and unlinks cached members of a found team who are not among them.
        var people = c.S.People.Where(p => p.IsActive && (Matches($"{p.FirstName} {p.LastName}") || teams.Any(t => t.ID == p.TeamId)))
            .OrderBy(p => p.LastName).ThenBy(p => p.FirstName).ToList();
        return Ok(new PhoneBookSummary
        {
            People = people.Take(count).Select(p => c.S.PersonFor(c.User, p)).ToList(),
            Teams = teams.Take(count).Select(t => c.S.TeamFor(c.User, t)).ToList(),
            TotalPeople = people.Count,
            TotalTeams = teams.Count,
        });
    }

    static ApiReply SetFavourite(Call c, string idName, HashSet<long> favourites, IEnumerable<long> known)
    {
        var id = c.Id(idName);
        if (!known.Contains(id)) return Fail($"No contact with {idName} {id}.");
        if (!bool.TryParse(c.Q("isFavourite"), out var fav)) return Fail("'isFavourite' must be True or False.");
        if (fav) favourites.Add(id); else favourites.Remove(id);
        return Ok(favourites.Count);
    }

    static ApiReply SetRecent(Call c, string idName, Dictionary<long, DateTime> recents, IEnumerable<long> known)
    {
        var id = c.Id(idName);
        if (!known.Contains(id)) return Fail($"No contact with {idName} {id}.");
        recents[id] = ParseDate(c.Q("openDate"));
        return Ok(recents.Count);
    }

    /// <summary>
    /// The client sends DateTime.ToString() in its own culture; of the readings that parse
    /// (ISO, month first, day first), the one nearest to now wins. Nothing readable: now.
    /// </summary>
    static DateTime ParseDate(string s)
    {
        var now = DateTime.UtcNow;
        var styles = DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
        var inv = CultureInfo.InvariantCulture;
        var found = new List<DateTime>();
        if (DateTime.TryParse(s, inv, styles, out var d)) found.Add(d);
        foreach (var day in new[] { "d/M/yyyy", "d.M.yyyy", "d-M-yyyy", "M/d/yyyy" })
            foreach (var time in new[] { "h:mm:ss tt", "H:mm:ss", "h:mm tt", "H:mm", "" })
                if (DateTime.TryParseExact(s?.Trim(), (day + " " + time).Trim(), inv, styles, out d)) found.Add(d);
        return found.Count == 0 ? now : found.OrderBy(x => Math.Abs((x - now).Ticks)).First();
    }

    static ApiReply GetCurrentUserInfo(Call c)
    {
        var u = c.User;
        var me = c.S.People.FirstOrDefault(p => p.ID == u.PersonId);
        var recentPeople = u.RecentPeople.OrderByDescending(kv => kv.Value).Select(kv => kv.Key).ToArray();
        var recentTeams = u.RecentTeams.OrderByDescending(kv => kv.Value).Select(kv => kv.Key).ToArray();
        // The user, their team's members, favourites and recents; then every team those people are in.
        var people = c.S.People.Where(p => p.ID == u.PersonId || (me?.TeamId != null && p.TeamId == me.TeamId)
            || u.FavouritePeople.Contains(p.ID) || u.RecentPeople.ContainsKey(p.ID)).ToList();
        var teamIds = people.Where(p => p.TeamId != null).Select(p => p.TeamId.Value)
            .Concat(u.FavouriteTeams).Concat(recentTeams).ToHashSet();
        // And the active members of those teams, which the team pages read from the device's cache.
        people = people.Union(c.S.People.Where(p => p.IsActive && p.TeamId != null && teamIds.Contains(p.TeamId.Value))).ToList();
        return Ok(new UserContactInfo
        {
            CurrentUserId = u.PersonId,
            FavouriteContacts = u.FavouritePeople.ToArray(),
            FavouriteTeams = u.FavouriteTeams.ToArray(),
            RecentContacts = recentPeople,
            RecentTeams = recentTeams,
            People = people.Select(p => c.S.PersonFor(u, p)).ToList(),
            Teams = c.S.Teams.Where(t => teamIds.Contains(t.ID)).Select(t => c.S.TeamFor(u, t)).ToList(),
        });
    }

    // ---- News, alerts

    static ApiReply GetNews(Call c) => Ok(WithIsNew(c.S.News.OrderByDescending(s => s.CreateDate), s => s.ID, c.User.ReadNews));

    /// <summary>Each item as sent, with IsNew while the user has not read it.</summary>
    static List<JObject> WithIsNew<T>(IEnumerable<T> items, Func<T, long> id, HashSet<long> read) => items.Select(i =>
    {
        var x = JObject.FromObject(i, JsonSerializer.Create(Json));
        x["IsNew"] = !read.Contains(id(i));
        return x;
    }).ToList();

    static ApiReply MarkNewsRead(Call c)
    {
        var story = c.S.News.FirstOrDefault(s => s.ID == c.Id("newsId"));
        if (story == null) return Fail($"No story with newsId {c.Q("newsId")}.");
        var count = int.TryParse(c.Q("count"), out var n) ? n : 1;
        if (count < 1) return Fail("'count' must be 1 or more.");
        story.TotalNumberOfViews += count;
        c.User.ReadNews.Add(story.ID);
        return Ok(story.TotalNumberOfViews);
    }

    static ApiReply GetAlerts(Call c) => Ok(WithIsNew(c.S.Alerts.OrderByDescending(a => a.CreateDate), a => a.ID, c.User.ReadAlerts));

    static ApiReply MarkAlertRead(Call c)
    {
        var alert = c.S.Alerts.FirstOrDefault(a => a.ID == c.Id("alertId"));
        if (alert == null) return Fail($"No alert with alertId {c.Q("alertId")}.");
        c.User.ReadAlerts.Add(alert.ID);
        return Ok(true);
    }

    // ---- Mail, devices

    static ApiReply SendEmail(Call c)
    {
        var to = c.Required("to").Trim();
        if (!to.Contains('@')) return Fail($"'{to}' is not an email address.", false);
        var mail = new SentMail(to, c.Q("subject") ?? "", c.BodyText() ?? "", c.User.Email);
        c.Host.Outbox.Add(mail);
        Console.WriteLine($"Mail from {mail.From} to {mail.To}: {mail.Subject}\n{mail.Body}\n");
        return Ok(true);
    }

    static ApiReply RegisterDevice(Call c)
    {
        var device = new RegisteredDevice(c.User.Email, c.Required("deviceId"), c.Required("deviceToken"), c.Q("platform") ?? "");
        c.Host.Devices.RemoveAll(d => d.Email == device.Email && d.DeviceId == device.DeviceId);
        c.Host.Devices.Add(device);
        // The client reads this route's payload as a PhoneBookSummary; it carries none.
        return Ok(null);
    }
}
