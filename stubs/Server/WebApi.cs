// Stand-in for the ColdFusion "web API" event server (notes G.2): GET index.cfm?fuseaction=IncomingMessage&Taggert=<HEX>,
// the query encrypted with CFMX_COMPAT; answers Login/SectorInformation with map data from the game's Resources and other
// messages with the content folder's webapi/MESSAGE.txt (an event script the game runs), else with an empty text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;

public partial class StandInServer
{
    /// <summary>The CFMX_COMPAT key shared with the client (dalvevikGameService.webAPIKey).</summary>
    public string WebApiKey { get; set; } = "YOUR_WEB_API_KEY";

    /// <summary>Decrypted web-API requests ("&message=…&…"), oldest first.</summary>
    public List<string> WebApiMessages { get; } = new List<string>();

    string WebApi(Dictionary<string, string> query, out int code, out string note)
    {
        code = 200;
        note = string.Empty;
        if (!query.TryGetValue("Taggert", out string hex) || hex.Length == 0) { code = 400; return "Web API error: no Taggert given."; }
        byte[] encrypted = FromHex(hex);
        if (encrypted == null) { code = 400; return "Web API error: Taggert is not hex."; }
        string plain = Encoding.ASCII.GetString(new RailoUtil.RailoCFMXCompat().transformString(WebApiKey, encrypted));
        var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string pair in plain.Split('&'))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0) p[pair.Substring(0, eq)] = WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
        if (!p.TryGetValue("message", out string message)) return "Web API error: the request could not be read (wrong key?).";
        note = " message=" + message;
        lock (gate)
        {
            WebApiMessages.Add(plain);
            if (WebApiMessages.Count > 200) WebApiMessages.RemoveAt(0);
            string V(string name) { return p.TryGetValue(name, out string v) ? v.Trim() : string.Empty; }
            if (message == "Login")
            {
                string refusal = CheckWebApiLogin(V("username"), V("password"), V("uid"), V("q"), V("email"));
                if (refusal != null) { note += " refused"; return refusal; }
                return MapAnswer(null);
            }
            if (message == "SectorInformation")
            {
                string coords = V("currentCoords").Length > 0 ? V("currentCoords") : V("coords");
                if (coords.Length == 0 && ships.TryGetValue(V("Name"), out Ship ship)) coords = ship.Coords;
                return MapAnswer(coords.Length > 0 ? coords : null);
            }
            return ReadAsset(Path.Combine(ContentDir, "webapi"), Path.GetFileName(message)) ?? string.Empty;
        }
    }

    // Null when the login holds, else the text the client shows.
    string CheckWebApiLogin(string user, string md5Password, string uid, string q, string email)
    {
        if (md5Password.Length > 0)
        {
            Account a = FindAccount(user);
            if (a == null || a.Guest) return "Login failed: unknown user '" + user + "'.";
            return string.Equals(Md5Hex(a.Password), md5Password, StringComparison.OrdinalIgnoreCase) ? null : "Login failed: wrong password.";
        }
        if (q.Length > 0)
        {
            Account a = accounts.FirstOrDefault(x => x.Uid == uid && !x.Guest);
            bool ok = a != null && a.Q == q
                      && (user.Length == 0 || string.Equals(user, a.Name, StringComparison.OrdinalIgnoreCase))
                      && (email.Length == 0 || string.Equals(email, a.Email, StringComparison.OrdinalIgnoreCase));
            return ok ? null : "Login failed: the sign-in data does not match an account.";
        }
        return "Login failed: no user name and password given.";
    }

    static string Md5Hex(string s)
    {
        using (MD5 md5 = MD5.Create())
            return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(s)).Select(b => b.ToString("X2")));
    }

    static byte[] FromHex(string hex)
    {
        if (hex.Length % 2 != 0) return null;
        var bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
            if (!byte.TryParse(hex.AsSpan(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out bytes[i])) return null;
        return bytes;
    }

    // {"customgames":[{"id", ship fields, "map":{…}}…]} for the game types whose map uses the web API; with coords,
    // each map holds only that location.
    string MapAnswer(string coords)
    {
        var games = new List<object>();
        string dir = Path.Combine(ResourcesDir ?? string.Empty, "json");
        var top = Json.Deserialize(ReadAsset(dir, "gametypes-top")) as Dictionary<string, object>;
        var scenarios = top != null && top.TryGetValue("scenarios", out object list) ? list as List<object> : null;
        foreach (object entry in scenarios ?? new List<object>())
        {
            var gameType = entry as Dictionary<string, object>;
            if (gameType == null) continue;
            Dictionary<string, object> map = null;
            foreach (string key in new[] { "map", "mapName", "mapFile", "mapname" })
            {
                if (map != null || !gameType.TryGetValue(key, out object v)) continue;
                map = v as Dictionary<string, object>;
                if (map == null && v is string mapName && mapName.Length > 0)
                    map = Json.Deserialize(ReadAsset(dir, mapName.Replace(".txt", string.Empty))) as Dictionary<string, object>;
            }
            if (map == null || !IsTrue(map.TryGetValue("useWebAPI", out object use) ? use : null)) continue;
            var answer = new Dictionary<string, object>();
            foreach (string key in new[] { "id", "gameName", "localShipResource", "localShipName", "localShipLayout" })
                if (gameType.TryGetValue(key, out object v)) answer[key] = v;
            var mapCopy = new Dictionary<string, object>(map);
            if (coords != null && map.TryGetValue("locations", out object locs) && locs is List<object> all)
                mapCopy["locations"] = all.Where(l => l is Dictionary<string, object> d && d.TryGetValue("coords", out object c) && (c as string) == coords).ToList();
            answer["map"] = mapCopy;
            games.Add(answer);
        }
        return Json.Serialize(new Dictionary<string, object> { { "customgames", games } });
    }

    static bool IsTrue(object v)
    {
        return v is bool b ? b : v is long l ? l != 0 : v is string s && (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase));
    }

    // Reads a text asset the way Resources.Load finds it: the name with a text extension, or the name itself.
    static string ReadAsset(string dir, string name)
    {
        foreach (string ext in new[] { ".txt", ".json", string.Empty })
        {
            string file = Path.Combine(dir, name + ext);
            if (File.Exists(file)) return File.ReadAllText(file);
        }
        return null;
    }
}
