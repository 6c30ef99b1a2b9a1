// Stand-in camera: the iAPI HTTP CGI (iAPI3 /iAPI/*.cgi, iAPI2 /cgi-bin/admin/*.cgi, the AJAX
// script) answered from the camera's keys: Key=Value reads, OK / Error replies, uploads.
using System.Text;
using Microsoft.AspNetCore.Http;

namespace CameraStandIn;

public static class Iapi
{
    /// <summary>The query split as cameras do: on '&amp;', then on the first '='; values are not URL-decoded.</summary>
    static List<(string Key, string Value)> Query(HttpContext ctx)
    {
        string q = ctx.Request.QueryString.HasValue ? ctx.Request.QueryString.Value.Substring(1) : "";
        return q.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p =>
        {
            int eq = p.IndexOf('=');
            return eq < 0 ? (p, "") : (p.Substring(0, eq), p.Substring(eq + 1));
        }).ToList();
    }

    static Task Reply(HttpContext ctx, string text, int status = 200)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "text/plain; charset=utf-8";
        return ctx.Response.WriteAsync(text + "\r\n");
    }

    public static async Task Handle(HttpContext ctx, Camera cam)
    {
        string path = ctx.Request.Path.Value ?? "";
        bool v2Path = path.StartsWith("/cgi-bin/admin/", StringComparison.OrdinalIgnoreCase);
        bool v3Path = path.StartsWith("/iAPI/", StringComparison.OrdinalIgnoreCase) || path.StartsWith("/php/", StringComparison.OrdinalIgnoreCase);
        // An iAPI2 camera has no /iAPI/ (its web server answers 502 there), an iAPI3 camera no /cgi-bin/admin/.
        if (cam.S.IapiVersion == 2 && v3Path) { await Reply(ctx, "502 Bad Gateway", 502); return; }
        if (cam.S.IapiVersion != 2 && v2Path) { await Reply(ctx, "404 Not Found", 404); return; }

        bool digestOnly = cam.DigestOnly;
        if (cam.State.Users.Count > 0)
        {
            // Digest cameras challenge with Digest but also take right Basic credentials sent up front (as the program sends them).
            CameraUser user = HttpAuth.Authorize(ctx, cam, out bool presented);
            if (user == null)
            {
                // Upload bodies of refused requests are read away so the client sees the 401.
                await ctx.Request.Body.CopyToAsync(Stream.Null);
                string header = ctx.Request.Headers.Authorization.ToString();
                cam.State.AddLog("iAPI " + path + ": " + (presented ? "wrong credentials (" + header.Split(' ')[0] + " " + HttpAuth.UserName(header) + ")" : "no credentials"));
                await HttpAuth.Challenge(ctx, cam, digestOnly);
                return;
            }
            string act = Query(ctx).FirstOrDefault(x => x.Key.Equals("action", StringComparison.OrdinalIgnoreCase)).Value ?? "";
            bool read = act.Equals("read", StringComparison.OrdinalIgnoreCase) || act.Equals("list", StringComparison.OrdinalIgnoreCase);
            if (user.Level != "Administrator" && !read)
            {
                await ctx.Request.Body.CopyToAsync(Stream.Null);
                await Reply(ctx, "Error: 403 user " + user.Name + " is not an administrator", 403);
                return;
            }
        }

        var q = Query(ctx);
        string action = q.FirstOrDefault(x => x.Key.Equals("action", StringComparison.OrdinalIgnoreCase)).Value ?? "";
        cam.State.AddLog("iAPI " + ctx.Request.Method + " " + path + ctx.Request.QueryString);
        string cgi = path.Substring(path.LastIndexOf('/') + 1).ToLowerInvariant();
        switch (cgi)
        {
            case "element.cgi" when action.Equals("read", StringComparison.OrdinalIgnoreCase):
            case "param.cgi" when action.Equals("list", StringComparison.OrdinalIgnoreCase):
                await Read(ctx, cam, q.Where(x => x.Key.Equals("group", StringComparison.OrdinalIgnoreCase)).Select(x => V2Group(x.Value, v2Path)).ToList());
                return;
            case "element.cgi" when action.Equals("update", StringComparison.OrdinalIgnoreCase):
            case "param.cgi" when action.Equals("update", StringComparison.OrdinalIgnoreCase):
                await Reply(ctx, Update(cam, q.Where(x => !x.Key.Equals("action", StringComparison.OrdinalIgnoreCase)).ToList()));
                return;
            case "date.cgi" when action.Equals("set", StringComparison.OrdinalIgnoreCase):
            {
                var keys = q.Where(x => x.Key != "action").Select(x => (x.Key.ToLowerInvariant() switch
                {
                    "year" => "Time.ServerDate.Year", "month" => "Time.ServerDate.Month", "day" => "Time.ServerDate.Day",
                    "hour" => "Time.ServerTime.Hour", "minute" => "Time.ServerTime.Minute", "second" => "Time.ServerTime.Second", _ => x.Key,
                }, x.Value)).ToList();
                await Reply(ctx, Update(cam, keys));
                return;
            }
            case "acctmgmt.cgi":
                await Reply(ctx, Accounts(cam, action, q.FirstOrDefault(x => x.Key == "user").Value ?? ""));
                return;
            case "pwdgrp.cgi" when action.Equals("update", StringComparison.OrdinalIgnoreCase):
                await Reply(ctx, Accounts(cam, "update", "user=" + q.FirstOrDefault(x => x.Key == "user").Value + ",password=" + q.FirstOrDefault(x => x.Key == "pwd").Value));
                return;
            case "reboot.cgi":
                cam.ScheduleReboot("iAPI reboot");
                await Reply(ctx, "OK");
                return;
            case "ptzfi.cgi" when action.Equals("AutoFocus", StringComparison.OrdinalIgnoreCase):
                cam.State.AddLog("auto focus run");
                await Reply(ctx, "OK");
                return;
            case "storage.cgi" when action.Equals("DevStatus", StringComparison.OrdinalIgnoreCase):
                await Reply(ctx, cam.State["Storage.SDCard"] == "1" ? "SD Card present" : "SD Card not present");
                return;
            case "license.cgi" when action.Equals("Explain", StringComparison.OrdinalIgnoreCase):
                await Reply(ctx, "action=Explain\r\naction=Status\r\naction=Download");
                return;
            case "license.cgi" when action.Equals("Status", StringComparison.OrdinalIgnoreCase):
                await Reply(ctx, "");   // no licence installed: unlicensed
                return;
            case "license.cgi" when action.Equals("download", StringComparison.OrdinalIgnoreCase):
                await ctx.Request.Body.CopyToAsync(Stream.Null);
                cam.State.AddLog("licence upload refused");
                await Reply(ctx, "Error: licence files are not accepted by this camera");
                return;
            case "analytics.cgi" when action.Equals("Explain", StringComparison.OrdinalIgnoreCase):
                await Reply(ctx, string.Join("\r\n", cam.State["Analytics.Engines"].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(e => "engine=" + e)));
                return;
            case "config.cgi" when action.Equals("upload", StringComparison.OrdinalIgnoreCase):
            {
                byte[] file = await UploadedFile(ctx, "upfile");
                if (file == null) { await Reply(ctx, "Error: no configuration file"); return; }
                List<string> refused = cam.State.ApplyText(Encoding.UTF8.GetString(file), true);
                if (refused.Count > 0) { await Reply(ctx, "Error: 404 unknown or read-only keys: " + string.Join(", ", refused)); return; }
                cam.State.AddLog("configuration file applied (" + file.Length + " bytes)");
                cam.SettingsChanged();
                await Reply(ctx, "OK");
                return;
            }
            case "firmwareupgrade.cgi" when action.Equals("upload", StringComparison.OrdinalIgnoreCase):
            {
                byte[] image = await UploadedFile(ctx, "upfile");
                string error = image == null ? "Firmware file is not correct: no file" : cam.Upgrade(image);
                await Reply(ctx, error ?? "OK");
                return;
            }
            case "doajax.php" when q.Any(x => x.Key == "script" && x.Value == "irComp"):
            {
                string data = Uri.UnescapeDataString(q.FirstOrDefault(x => x.Key == "data").Value ?? "").Replace("\\", "");
                string op = Json(data, "op"), val = Json(data, "val");
                const string key = "ImageSource.Device.DayNight.IR.Focus.Enabled";
                if (op == "set" && (val == "0" || val == "1")) { cam.State[key] = val; await Reply(ctx, "OK"); }
                else if (op == "get") await Reply(ctx, "{\"op\":\"get\",\"val\":\"" + cam.State[key] + "\"}");
                else await Reply(ctx, "Error: bad irComp request");
                return;
            }
        }
        await Reply(ctx, "Error: 404 unsupported request " + path + "?" + string.Join("&", q.Select(x => x.Key + "=" + x.Value)), 404);
    }

    static string V2Group(string group, bool v2) => !v2 ? group : group switch { "Time" => "Time.ServerTime", "Date" => "Time.ServerDate", _ => group };

    static string Json(string json, string name)
    {
        var m = System.Text.RegularExpressions.Regex.Match(json, "\"" + name + "\"\\s*:\\s*\"([^\"]*)\"");
        return m.Success ? m.Groups[1].Value : null;
    }

    static Task Read(HttpContext ctx, Camera cam, List<string> groups)
    {
        var lines = new List<string>();
        foreach (string g in groups)
        {
            List<string> found = cam.State.Read(g);
            if (found.Count == 0) return Reply(ctx, "Error: 404 unknown group " + g);
            lines.AddRange(found);
        }
        return Reply(ctx, string.Join("\r\n", lines));
    }

    /// <summary>Applies all the pairs or none; returns OK or the Error line.</summary>
    static string Update(Camera cam, List<(string Key, string Value)> pairs)
    {
        if (pairs.Count == 0) return "Error: nothing to update";
        foreach (var (k, v) in pairs)
        {
            if (!cam.State.Knows(k)) return "Error: 404 unknown key " + k;
            if (CameraState.IsReadOnly(k)) return "Error: key " + k + " is read-only";
        }
        try
        {
            lock (cam.State.Lock)
                foreach (var (k, v) in pairs) cam.State.Write(k, Uri.UnescapeDataString(v));
        }
        catch (FormatException e)
        {
            return "Error: " + e.Message;
        }
        cam.State.AddLog("iAPI update " + string.Join("&", pairs.Select(p => p.Key + "=" + p.Value)));
        cam.SettingsChanged();
        return "OK";
    }

    /// <summary>user=&lt;name&gt;,password=&lt;pwd&gt;,level=&lt;Level&gt; (create, update) or user=&lt;name&gt; (delete).</summary>
    static string Accounts(Camera cam, string action, string spec)
    {
        var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["user"] = spec };
        int firstComma = spec.IndexOf(",password=", StringComparison.OrdinalIgnoreCase);
        if (firstComma >= 0)
        {
            fields["user"] = spec.Substring(0, firstComma);
            string rest = spec.Substring(firstComma + 10);
            int lvl = rest.LastIndexOf(",level=", StringComparison.OrdinalIgnoreCase);
            fields["password"] = lvl < 0 ? rest : rest.Substring(0, lvl);
            if (lvl >= 0) fields["level"] = rest.Substring(lvl + 7);
        }
        string name = Uri.UnescapeDataString(fields["user"]);
        if (name.Length == 0) return "Error: no user";
        lock (cam.State.Lock)
        {
            CameraUser u = cam.State.FindUser(name);
            string level = fields.TryGetValue("level", out string l) ? l : u?.Level ?? "User";
            if (!new[] { "Administrator", "Operator", "User", "Anonymous", "Extended" }.Contains(level, StringComparer.OrdinalIgnoreCase)) return "Error: unknown level " + level;
            level = char.ToUpperInvariant(level[0]) + level.Substring(1).ToLowerInvariant();
            switch (action.ToLowerInvariant())
            {
                case "create":
                    if (u != null) return "Error: user " + name + " exists";
                    if (!fields.ContainsKey("password")) return "Error: no password";
                    cam.State.Users.Add(new CameraUser { Name = name, Password = Uri.UnescapeDataString(fields["password"]), Level = level });
                    break;
                case "update":
                    if (u == null) return "Error: no user " + name;
                    if (fields.TryGetValue("password", out string pw)) u.Password = Uri.UnescapeDataString(pw);
                    u.Level = level;
                    break;
                case "delete":
                    if (u == null) return "Error: no user " + name;
                    cam.State.Users.Remove(u);
                    break;
                default:
                    return "Error: unknown action " + action;
            }
        }
        cam.State.AddLog("account " + action.ToLowerInvariant() + ": " + name);
        return "OK";
    }

    /// <summary>The named part of a multipart/form-data upload (else its first part), or a plain body.</summary>
    public static async Task<byte[]> UploadedFile(HttpContext ctx, string field)
    {
        var ms = new MemoryStream();
        await ctx.Request.Body.CopyToAsync(ms);
        byte[] body = ms.ToArray();
        string type = ctx.Request.ContentType ?? "";
        if (!type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)) return body.Length > 0 ? body : null;
        var parts = Mime.ReadMultipart(body, type);
        // A part whose own Content-Type is multipart/form-data (as the hand-made Digest upload sends) still carries the file as its body.
        Part p = parts.FirstOrDefault(x => x.Disposition("name") == field) ?? parts.FirstOrDefault(x => x.Disposition("filename") != null) ?? parts.FirstOrDefault();
        return p?.Body;
    }
}
