// Stand-in camera: HTTP Basic and Digest (RFC 2617, MD5, qop=auth) checked against the camera's users.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace CameraStandIn;

public static class HttpAuth
{
    static readonly ConcurrentDictionary<string, DateTime> Nonces = new();

    public static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

    public static string Realm(Camera cam) => cam.S.Model + " " + cam.S.MacHex;

    /// <summary>The user the request's Authorization header proves, or null; presented tells whether it had one.</summary>
    public static CameraUser Authorize(HttpContext ctx, Camera cam, out bool presented)
    {
        string header = ctx.Request.Headers.Authorization.ToString();
        presented = !string.IsNullOrEmpty(header);
        if (!presented) return null;
        if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            string pair;
            try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
            catch (FormatException) { return null; }
            int colon = pair.IndexOf(':');
            return colon < 0 ? null : cam.State.Check(pair.Substring(0, colon), pair.Substring(colon + 1));
        }
        if (!header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase)) return null;
        var p = DigestParameters(header.Substring(7));
        // Unlike RFC 2617, where a server may answer a nonce it no longer holds with a fresh
        // challenge marked stale=true, here an unknown or pruned nonce just fails, and Challenge
        // never sends stale.
        if (!p.TryGetValue("username", out string name) || !p.TryGetValue("nonce", out string nonce) || !p.TryGetValue("response", out string response)
            || !Nonces.ContainsKey(nonce))
            return null;
        CameraUser user = cam.State.FindUser(name);
        if (user == null) return null;
        p.TryGetValue("uri", out string uri);
        p.TryGetValue("realm", out string realm);
        // The algorithm parameter is not read: HA1 is always the plain MD5 form, whereas RFC 2617
        // adds the nonce and cnonce to HA1 when the algorithm is MD5-sess.
        string ha1 = Md5(name + ":" + (realm ?? Realm(cam)) + ":" + user.Password);
        // RFC 2617 has the server check that the digest-uri names the resource in the request
        // line; this stub hashes the uri from the header without comparing it to the request path.
        string ha2 = Md5(ctx.Request.Method + ":" + uri);
        string expected = p.TryGetValue("qop", out string qop)
            ? Md5(ha1 + ":" + nonce + ":" + p.GetValueOrDefault("nc") + ":" + p.GetValueOrDefault("cnonce") + ":" + qop + ":" + ha2)
            : Md5(ha1 + ":" + nonce + ":" + ha2);
        return realm == Realm(cam) && string.Equals(expected, response, StringComparison.OrdinalIgnoreCase) ? user : null;
    }

    /// <summary>The user name an Authorization header names (for the camera's log).</summary>
    public static string UserName(string header)
    {
        if (header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase)) return DigestParameters(header.Substring(7)).GetValueOrDefault("username");
        try { return Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(':')[0]; }
        catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException) { return ""; }
    }

    static Dictionary<string, string> DigestParameters(string text)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        int i = 0;
        while (i < text.Length)
        {
            while (i < text.Length && (text[i] == ' ' || text[i] == ',')) i++;
            int eq = text.IndexOf('=', i);
            if (eq < 0) break;
            string key = text.Substring(i, eq - i).Trim();
            i = eq + 1;
            string value;
            if (i < text.Length && text[i] == '"')
            {
                int close = text.IndexOf('"', i + 1);
                if (close < 0) close = text.Length;
                value = text.Substring(i + 1, close - i - 1);
                i = close + 1;
            }
            else
            {
                int comma = text.IndexOf(',', i);
                if (comma < 0) comma = text.Length;
                value = text.Substring(i, comma - i).Trim();
                i = comma;
            }
            d[key] = value;
        }
        return d;
    }

    /// <summary>Answers 401 with a Basic or Digest challenge (realm, nonce and qop quoted).</summary>
    public static async Task Challenge(HttpContext ctx, Camera cam, bool digest)
    {
        ctx.Response.StatusCode = 401;
        if (digest)
        {
            string nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            Nonces[nonce] = DateTime.UtcNow;
            foreach (var old in Nonces.Where(n => n.Value < DateTime.UtcNow.AddHours(-1)).ToList()) Nonces.TryRemove(old.Key, out _);
            ctx.Response.Headers.WWWAuthenticate = $"Digest realm=\"{Realm(cam)}\", nonce=\"{nonce}\", qop=\"auth\", algorithm=MD5";
        }
        else
        {
            ctx.Response.Headers.WWWAuthenticate = $"Basic realm=\"{Realm(cam)}\"";
        }
        ctx.Response.ContentType = "text/plain";
        await ctx.Response.WriteAsync("401 Unauthorized");
    }
}
