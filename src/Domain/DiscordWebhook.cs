using System.Text.RegularExpressions;

namespace Renrelia.Hostpanel.Plugins.Discord.Domain;

/// <summary>
/// A Discord webhook address, which is a credential: whoever reads it posts as that webhook and is
/// never asked about the owner.
/// </summary>
/// <remarks>
/// Only the two Discord hosts are accepted, and only the webhook path Discord issues, so the
/// credential cannot be aimed at an address the plugin did not mean. The address
/// itself is never part of a failure, a log, or this object's text form; that redaction is pinned
/// by <c>DiscordArchitectureTests</c>.
/// </remarks>
public sealed class DiscordWebhook
{
    private DiscordWebhook(string id, string token)
    {
        Id = id;
        Token = token;
    }

    /// <summary>The identifier Discord gave the webhook. Safe to show and to log.</summary>
    public string Id { get; }

    /// <summary>The secret part. Never rendered anywhere.</summary>
    public string Token { get; }

    /// <summary>The hosts a webhook address may name. Both stand for the same API.</summary>
    public static readonly IReadOnlyList<string> AllowedHosts = ["discord.com", "discordapp.com"];

    /// <summary>The path Discord issues webhooks under, versioned or not.</summary>
    /// <remarks>
    /// The identifier is a run of 17 to 20 digits and the token a run of 20 to 128 letters, digits,
    /// underscores and hyphens, so a typo does not look like a working address.
    /// </remarks>
    private static readonly Regex WebhookPath = new(
        @"^/api(?:/v[0-9]{1,2})?/webhooks/(?<id>[0-9]{17,20})/(?<token>[A-Za-z0-9_-]{20,128})/?$",
        RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100));

    /// <summary>Reads text into a webhook, or refuses it.</summary>
    public static bool TryParse(string? text, out DiscordWebhook? webhook)
    {
        // The out value is null on every path that returns false.
        webhook = null;

        // Surrounding whitespace is dropped. Null, blank and relative text are refused.
        if (string.IsNullOrWhiteSpace(text) ||
            !Uri.TryCreate(text.Trim(), UriKind.Absolute, out var address))
        {
            return false;
        }

        // The address must use https on port 443, with no user info, query or fragment. IdnHost
        // compares the ASCII (punycode) form, and lowercasing lets "Discord.com" match.
        if (address.Scheme != Uri.UriSchemeHttps || !address.IsDefaultPort ||
            address.UserInfo.Length > 0 || address.Query.Length > 0 || address.Fragment.Length > 0 ||
            !AllowedHosts.Contains(address.IdnHost.ToLowerInvariant()))
        {
            return false;
        }

        // AbsolutePath excludes the query, and the pattern is anchored at both ends. It accepts
        // "/api/webhooks/…" and "/api/v10/webhooks/…", with an optional trailing slash.
        var match = WebhookPath.Match(address.AbsolutePath);
        if (!match.Success)
        {
            return false;
        }

        // Only the id and token are kept. The saved host and API version are dropped, and requests
        // are rebuilt from DiscordEndpoint.
        webhook = new DiscordWebhook(match.Groups["id"].Value, match.Groups["token"].Value);
        return true;
    }

    /// <summary>Says it is a webhook without saying which one: the token is never rendered.</summary>
    public override string ToString() => $"webhook {Id}";
}
