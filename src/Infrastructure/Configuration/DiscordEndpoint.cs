using Renrelia.Hostpanel.Plugins.Discord.Domain;

namespace Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Configuration;

/// <summary>
/// Where a webhook's requests go, built from the stored credential rather than read from the
/// Hostpanel: an arbitrary URL field must not be able to aim one at an internal address.
/// </summary>
public static class DiscordEndpoint
{
    /// <summary>The API every request goes to, pinned here so no caller turns it into a string.</summary>
    public static readonly Uri BaseAddress = new("https://discord.com/api/v10/");

    /// <summary>Most bytes an answer is allowed to be, so a reply cannot grow without bound.</summary>
    public const int MaxAnswerBytes = 64 * 1024;

    /// <summary>
    /// How long one request may take, so a request that stopped answering cannot hold a pass
    /// for longer.
    /// </summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    /// <summary>The address a webhook is asked to post to.</summary>
    public static Uri Execute(DiscordWebhook webhook)
    {
        // A null webhook throws here. The address built has no query of its own, so "?wait=true"
        // is its only one.
        ArgumentNullException.ThrowIfNull(webhook);

        // `wait=true` is what makes Discord answer with the created message instead of 204.
        return new Uri(Webhook(webhook) + "?wait=true");
    }

    /// <summary>The webhook's own address, which is what a check reads and what a send extends.</summary>
    public static Uri Webhook(DiscordWebhook webhook)
    {
        ArgumentNullException.ThrowIfNull(webhook);
        // The trailing slash on BaseAddress keeps "/api/v10/" when the relative path is resolved;
        // without it, "v10" would be replaced. TryParse limits the token to letters, digits, "_"
        // and "-", so no escaping is needed.
        return new Uri(BaseAddress, "webhooks/" + webhook.Id + "/" + webhook.Token);
    }
}
