namespace Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Configuration;

/// <summary>
/// The names an admin's settings are saved under, and where a message's own template lives.
/// </summary>
public static class DiscordConfigKeys
{
    /// <summary>The webhook address, which is the credential.</summary>
    public const string WebhookUrl = "webhook_url";

    /// <summary>
    /// The visible name for this webhook's messages, sent in each message's body.
    /// </summary>
    public const string Username = "username";

    /// <summary>
    /// The admin's own wording for a message, written with the template's tokens, so one sender
    /// can handle every event.
    /// </summary>
    public const string MessageTemplate = "message_template";

    /// <summary>Every saved key, in the order the page and the table read them.</summary>
    public static IReadOnlyList<string> All { get; } = [WebhookUrl, Username, MessageTemplate];
}
