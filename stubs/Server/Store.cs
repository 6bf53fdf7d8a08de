// Stands in for the app's server (https://portal.example/umbraco/api/), which can't be had here:
// the state it keeps, loaded from its data file (seed.json) and changed by the routes in Api.cs.
using Newtonsoft.Json;
using VellaZo.PhoneBook.Data.Models.Alerts;
using VellaZo.PhoneBook.Data.Models.Contacts;
using VellaZo.PhoneBook.Data.Models.News;
using VellaZo.PhoneBook.Models.AppManagement;
using VellaZo.PhoneBook.Models.Auth;

namespace VellaZo.PhoneBook.Server;

public class SecurityQuestion
{
    public int Id { get; set; }
    public string Question { get; set; }
    public ChallengeAnswerType Type { get; set; }
    /// <summary>The answer: text (compared ignoring case) or a date "yyyy-MM-dd" for DATE.</summary>
    public string Answer { get; set; }
}

public class User
{
    public string Email { get; set; }
    public string Password { get; set; }
    /// <summary>Null until the first sign-in sets one.</summary>
    public string Pin { get; set; }
    public bool Active { get; set; } = true;
    /// <summary>The person this user is.</summary>
    public long PersonId { get; set; }
    public List<SecurityQuestion> Questions { get; set; } = new();
    public HashSet<long> FavouritePeople { get; set; } = new();
    public HashSet<long> FavouriteTeams { get; set; } = new();
    public Dictionary<long, DateTime> RecentPeople { get; set; } = new();
    public Dictionary<long, DateTime> RecentTeams { get; set; } = new();
    public HashSet<long> ReadNews { get; set; } = new();
    public HashSet<long> ReadAlerts { get; set; } = new();
    public Dictionary<string, string> Settings { get; set; } = new();
    public int FailedPins { get; set; }
    public bool Locked { get; set; }
}

public record SentMail(string To, string Subject, string Body, string From);

public record RegisteredDevice(string Email, string DeviceId, string DeviceToken, string Platform);

/// <summary>Everything the server knows; one instance per (re)seed.</summary>
public class Store
{
    public List<User> Users { get; set; } = new();
    public List<Team> Teams { get; set; } = new();
    public List<Person> People { get; set; } = new();
    public List<Story> News { get; set; } = new();
    public List<Alert> Alerts { get; set; } = new();
    public List<AppDetails> Apps { get; set; } = new();
    public Dictionary<string, string> DefaultSettings { get; set; } = new();
    public string ITOperatingHours { get; set; }

    [JsonIgnore] public Dictionary<string, User> Tokens { get; } = new();

    public static Store Load(string file) =>
        JsonConvert.DeserializeObject<Store>(File.ReadAllText(file), Api.Json);

    public User FindUser(string email) =>
        Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

    public string NewToken(User u)
    {
        var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24));
        Tokens[token] = u;
        return token;
    }

    public Person PersonFor(User u, Person p)
    {
        var x = Clone(p);
        x.IsFavourite = u.FavouritePeople.Contains(p.ID);
        x.LastAccessed = u.RecentPeople.GetValueOrDefault(p.ID);
        return x;
    }

    public Team TeamFor(User u, Team t)
    {
        var x = Clone(t);
        x.IsFavourite = u.FavouriteTeams.Contains(t.ID);
        x.LastAccessed = u.RecentTeams.GetValueOrDefault(t.ID);
        x.Members = People.Where(p => p.TeamId == t.ID && p.IsActive).Select(p => PersonFor(u, p)).ToList();
        return x;
    }

    static T Clone<T>(T o) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o, Api.Json), Api.Json);
}
