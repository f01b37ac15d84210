// Stand-in for the game service web service (notes G.1): accounts, sessions, remember-me keys, entitlements, instances,
// custom scenarios (files of the content folder), chat and reports, answered in the client's {"action","status","data"}
// envelope. All else in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MiniJSON;

public partial class StandInServer
{
    sealed class Account
    {
        public string Name, Email = string.Empty, Password = string.Empty, Uid, Q = string.Empty;
        public bool Guest;
        public readonly HashSet<string> Keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public readonly HashSet<string> RememberKeys = new HashSet<string>();
    }

    sealed class Session { public string Id; public Account Account; public DateTime LastSeen; public string Server = "", Version = ""; }

    sealed class Instance
    {
        public string Id, GameType, Owner;
        public int State = 1;
        public readonly Dictionary<string, string> Nvp = new Dictionary<string, string>();
        public readonly Dictionary<string, InstanceObject> Objects = new Dictionary<string, InstanceObject>();
        public readonly HashSet<string> Users = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    sealed class InstanceObject
    {
        public string Id, Type = string.Empty, Name = string.Empty, Coords = string.Empty;
        public int Faction = -1, State;
        public float Health = 100f, HealthCurrent = 100f;
    }

    sealed class Ship { public string Type, Coords, Instance; }

    sealed class Refused : Exception { public Refused(string status) : base(status) { } }

    static readonly HashSet<string> sessionActions = new HashSet<string>
    {
        "terminate", "ping", "chatadd", "chatlist", "chatlistv2", "customscenariolist", "customscenariodetails", "launch",
        "feedback", "success", "battle", "instanceadd", "instanceping", "instancesetnvp", "instancelist", "instanceobjectupdate",
    };

    readonly object gate = new object();
    readonly List<Account> accounts = new List<Account>();
    readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
    readonly Dictionary<string, Instance> instances = new Dictionary<string, Instance>();
    readonly Dictionary<string, Ship> ships = new Dictionary<string, Ship>(StringComparer.OrdinalIgnoreCase);
    readonly List<string> chat = new List<string>();
    int nextUid = 1, guestCount;

    /// <summary>Reports received (launch, feedback, success, battle) as "action|user|value|…", oldest first.</summary>
    public List<string> Reports { get; } = new List<string>();

    /// <summary>Gives an account an entitlement key (upgraded, trio, beta, sysop, superadmin, ks3…); sent in its next
    /// login's keylist. The only way keys are ever set.</summary>
    public void GrantKey(string userName, string key)
    {
        lock (gate)
        {
            Account a = FindAccount(userName);
            if (a == null) throw new KeyNotFoundException("No account named '" + userName + "'.");
            a.Keys.Add(key);
        }
    }

    // The custom scenarios: each .json file in the content folder's customscenarios folder holds one's details object
    // ("id", "gameName" and the scenario's fields, as in json/gametypes-top), read when asked for: id, name, details.
    List<string[]> CustomScenarios()
    {
        string dir = Path.Combine(ContentDir, "customscenarios");
        if (!Directory.Exists(dir)) return new List<string[]>();
        return Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal).Select(f => File.ReadAllText(f).Trim())
            .Select(json => Json.Deserialize(json) is Dictionary<string, object> d ? new[] { Text(d, "id"), Text(d, "gameName"), json } : null)
            .Where(c => c != null).ToList();
    }

    static string Text(Dictionary<string, object> d, string key) { return d.TryGetValue(key, out object v) ? v as string ?? string.Empty : string.Empty; }

    string GameService(Dictionary<string, string> f, out string note)
    {
        string action = Field(f, "action"), status = "OK", data;
        lock (gate)
        {
            try { data = Act(action, f); }
            catch (Refused r) { status = r.Message; data = string.Empty; }
        }
        note = " action=" + action + " status=" + status;
        return Json.Serialize(new Dictionary<string, object> { { "action", action }, { "status", status }, { "data", data } });
    }

    static string Field(Dictionary<string, string> f, string name) { return f.TryGetValue(name, out string v) ? v.Trim() : string.Empty; }

    // Text put between '|' separators must hold no separators of its own.
    static string Clean(string s) { return (s ?? string.Empty).Replace('|', '/').Replace('\n', ' ').Replace('\r', ' '); }

    static string NewToken() { return Guid.NewGuid().ToString("N"); }

    Account FindAccount(string nameOrEmail)
    {
        if (string.IsNullOrEmpty(nameOrEmail)) return null;
        return accounts.FirstOrDefault(a => string.Equals(a.Name, nameOrEmail, StringComparison.OrdinalIgnoreCase)
                                            || (a.Email.Length > 0 && string.Equals(a.Email, nameOrEmail, StringComparison.OrdinalIgnoreCase)));
    }

    string Act(string action, Dictionary<string, string> f)
    {
        switch (action)
        {
            case "signup": return Signup(f);
            case "login": return Login(f);
            case "guest": return Guest(f);
            case "chatListNoSession": case "chatListNoSessionv2": return UserSessionList();
        }
        if (!sessionActions.Contains(action)) throw new Refused("Unknown action '" + action + "'.");
        if (!sessions.TryGetValue(Field(f, "session_id"), out Session s)) throw new Refused("Session Invalid.");
        s.LastSeen = DateTime.UtcNow;
        string user = s.Account.Name;
        switch (action)
        {
            case "terminate": sessions.Remove(s.Id); return string.Empty;
            case "ping": return string.Empty;
            case "chatadd":
                if (Field(f, "text").Length == 0) throw new Refused("Chat text can not be empty.");
                chat.Add(string.Join("|", Clean(Field(f, "chatMsgID")), Clean(user), Clean(Field(f, "targetType")), Clean(Field(f, "targetName")), Clean(Field(f, "text"))));
                if (chat.Count > 100) chat.RemoveAt(0);
                return UserSessionList();
            case "chatlist": case "chatlistv2": return UserSessionList();
            case "customscenariolist":
                return Json.Serialize(CustomScenarios().Select(c => (object)new Dictionary<string, object> { { "id", c[0] }, { "name", c[1] } }).ToList());
            case "customscenariodetails":
                string[] found = CustomScenarios().FirstOrDefault(c => c[0] == Field(f, "customscenarioid"));
                if (found == null) throw new Refused("Custom scenario not found.");
                return found[2];
            case "launch": return Report(action, user, Field(f, "shipName"), Field(f, "shipType"), Field(f, "scenarioName"), Field(f, "factionName"));
            case "feedback":
                if (Field(f, "message").Length == 0) throw new Refused("Message can not be empty.");
                return Report(action, user, Field(f, "message"), Field(f, "clientInfo"), Field(f, "version"));
            case "success": return Report(action, user, Field(f, "mission"));
            case "battle": return Report(action, user, Field(f, "ship1"), Field(f, "ship2"));
            case "instancelist": return string.Concat(instances.Values.Select(i => "[[[" + InstanceLine(i)));
        }
        string instanceId = Field(f, "instance_id");
        if (instanceId.Length == 0) throw new Refused("Instance id can not be empty.");
        if (instanceId.Contains('|') || instanceId.Contains('\n')) throw new Refused("Instance id may not contain '|' or line breaks.");
        instances.TryGetValue(instanceId, out Instance inst);
        if (action == "instanceadd")
        {
            if (inst == null)
            {
                inst = new Instance { Id = instanceId, GameType = Clean(Field(f, "gameType")), Owner = Clean(user) };
                instances.Add(instanceId, inst);
            }
            inst.Users.Add(user);
            return InstanceLine(inst);
        }
        if (inst == null) throw new Refused("Instance not found.");
        inst.Users.Add(user);
        switch (action)
        {
            case "instanceping":
                string shipName = Field(f, "shipName");
                if (shipName.Length > 0) ships[shipName] = new Ship { Type = Field(f, "shipType"), Coords = Field(f, "currentCoords"), Instance = instanceId };
                break;
            case "instancesetnvp":
                string name = Field(f, "name"), value = Field(f, "value");
                if (name.Length == 0) throw new Refused("Name can not be empty.");
                if ((name + value).IndexOfAny(new[] { ':', '|', '\n', '\r' }) >= 0) throw new Refused("Name and value may not contain ':', '|' or line breaks.");
                inst.Nvp[name] = value;
                break;
            case "instanceobjectupdate":
                string objectId = Field(f, "object_id");
                if (objectId.Length == 0) throw new Refused("Object id can not be empty.");
                if (!float.TryParse(Field(f, "health"), NumberStyles.Float, CultureInfo.InvariantCulture, out float health)) throw new Refused("Health is not a number.");
                if (!int.TryParse(Field(f, "state"), out int state)) throw new Refused("State is not a number.");
                if (!inst.Objects.TryGetValue(objectId, out InstanceObject o))
                    inst.Objects[objectId] = o = new InstanceObject { Id = Clean(objectId), Name = Clean(objectId) };
                o.HealthCurrent = health;
                o.Health = Math.Max(o.Health, health);
                o.State = state;
                break;
        }
        return InstanceLine(inst);
    }

    string Report(params string[] parts)
    {
        Reports.Add(string.Join("|", parts.Select(Clean)));
        return string.Empty;
    }

    // instance|id|gameType|owner|users|state|name:value…, then |instanceobject|… segments for its objects.
    static string InstanceLine(Instance i)
    {
        var sb = new StringBuilder("instance|" + i.Id + "|" + i.GameType + "|" + i.Owner + "|" + i.Users.Count + "|" + i.State);
        foreach (var kv in i.Nvp) sb.Append('|').Append(kv.Key).Append(':').Append(kv.Value);
        foreach (InstanceObject o in i.Objects.Values)
            sb.Append("|instanceobject|").Append(string.Join("|", i.Id, o.Id, o.Type, o.Name, o.Coords, o.Faction, o.State,
                o.Health.ToString("R", CultureInfo.InvariantCulture), o.HealthCurrent.ToString("R", CultureInfo.InvariantCulture)));
        return sb.ToString();
    }

    string Signup(Dictionary<string, string> f)
    {
        string name = Field(f, "username"), email = Field(f, "email"), password = Field(f, "password");
        if (name.Length == 0) throw new Refused("User name can not be empty.");
        if (name.IndexOfAny(new[] { '|', '\n', '\r', '~', '@' }) >= 0) throw new Refused("User name may not contain '|', '~' or '@'.");
        if (email.Length == 0) throw new Refused("Email can not be empty.");
        if (!email.Contains('@') || email.IndexOfAny(new[] { '|', '\n', '\r', ' ' }) >= 0) throw new Refused("Email address is not valid.");
        if (password.Length == 0) throw new Refused("Password can not be empty.");
        if (FindAccount(name) != null) throw new Refused("User name '" + name + "' is already taken.");
        if (FindAccount(email) != null) throw new Refused("Email address '" + email + "' is already registered.");
        var a = new Account { Name = name, Email = email, Password = password, Uid = (nextUid++).ToString(), Q = NewToken() };
        accounts.Add(a);
        return SignIn(a, f, null);
    }

    string Login(Dictionary<string, string> f)
    {
        string login = Field(f, "email"), password = Field(f, "password");
        if (login.Length == 0) throw new Refused("Email or user name can not be empty.");
        if (password.Length == 0) throw new Refused("Password can not be empty.");
        Account a = FindAccount(login);
        if (a == null || a.Guest) throw new Refused("No account with the email or user name '" + login + "'.");
        string usedKey = null;
        if (password != a.Password)
        {
            if (!a.RememberKeys.Contains(password)) throw new Refused("Password is incorrect.");
            usedKey = password;
        }
        return SignIn(a, f, usedKey);
    }

    // The players online: "name|realPlayer|realCharacter|server|version" entries joined by "~~~", as the menu reads them.
    string UserSessionList()
    {
        return string.Join("~~~", sessions.Values.Select(v => string.Join("|", Clean(v.Account.Name), "", "", Clean(v.Server), Clean(v.Version))));
    }

    string Guest(Dictionary<string, string> f)
    {
        string name;
        do name = "Guest" + (++guestCount); while (FindAccount(name) != null);
        var a = new Account { Name = name, Uid = (nextUid++).ToString(), Guest = true };
        accounts.Add(a);
        string sid = NewToken();
        sessions[sid] = new Session { Id = sid, Account = a, LastSeen = DateTime.UtcNow, Server = Field(f, "serverCode"), Version = Field(f, "version") };
        return "session_id|" + sid + "\nusername|" + name;
    }

    // A new session and the account lines the client reads (session_id, username, uid, q, email, keylist, rk).
    string SignIn(Account a, Dictionary<string, string> f, string usedKey)
    {
        string sid = NewToken();
        sessions[sid] = new Session { Id = sid, Account = a, LastSeen = DateTime.UtcNow, Server = Field(f, "serverCode"), Version = Field(f, "version") };
        var lines = new List<string>
        {
            "session_id|" + sid, "username|" + a.Name, "uid|" + a.Uid, "q|" + a.Q, "email|" + a.Email,
            "keylist|" + string.Join("|", a.Keys.Select(Clean)),
        };
        if (Field(f, "rememberme") == "1")
        {
            string key = usedKey ?? NewToken();
            a.RememberKeys.Add(key);
            lines.Add("rk|" + key);
        }
        return string.Join("\n", lines);
    }
}
