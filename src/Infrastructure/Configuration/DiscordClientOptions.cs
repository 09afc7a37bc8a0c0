using Renrelia.Hostpanel.Plugins.Discord.Domain;

namespace Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Configuration;

/// <summary>What one webhook call needs to know, read once from the control plane settings.</summary>
/// <remarks>
/// The webhook address is the credential and only ever sits in the address of a request built
/// here: it appears in no message, log, or error. <see cref="Username" /> is not a secret, but it
/// shapes every message, so reading it here keeps the send and the check from each carrying a
/// copy.
/// </remarks>
public sealed class DiscordClientOptions(DiscordWebhook webhook, string? username)
{
    /// <summary>The webhook to send through.</summary>
    public DiscordWebhook Webhook { get; } = webhook ?? throw new ArgumentNullException(nameof(webhook));

    /// <summary>The visible name for this webhook's messages, if one was chosen.</summary>
    public string? Username { get; } = username;
}
