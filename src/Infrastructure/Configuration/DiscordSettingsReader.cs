using Microsoft.Extensions.Configuration;
using Renrelia.Hostpanel.Plugins.Discord.Domain;

namespace Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Configuration;

/// <summary>
/// Turns an admin's saved settings into the options a webhook call runs with, and into the values
/// their form shows back.
/// </summary>
/// <remarks>
/// The stored values are checked where they are stored too, but this reading is what every call
/// actually runs with, so it refuses a bad value rather than trusting that no other writer exists:
/// a webhook address aimed at an internal host is a request forgery, and a name carrying a
/// control character is a message that did not get sent.
/// </remarks>
public sealed class DiscordSettingsReader(IConfiguration configuration)
{
    /// <summary>
    /// Settings are read from keys such as "integration:discord:webhook_url".
    /// </summary>
    private const string PluginId = "discord";

    private readonly IConfiguration _configuration =
        configuration ?? throw new ArgumentNullException(nameof(configuration));

    /// <summary>Reads every setting a webhook call uses, refusing one that is not valid.</summary>
    /// <exception cref="InvalidOperationException">Thrown when the saved webhook or name is not valid.</exception>
    public DiscordClientOptions ReadClient()
    {
        // A missing address reaches TryParse as null and is refused like a malformed one. The null
        // check is there for the compiler's flow analysis.
        if (!DiscordWebhook.TryParse(Read(DiscordConfigKeys.WebhookUrl), out var webhook) || webhook is null)
        {
            // The message shows only the first allowed host and never echoes the saved value.
            throw Invalid("The webhook address is missing or is not an " +
                         $"https://{DiscordWebhook.AllowedHosts[0]}/api/webhooks/{{id}}/{{token}} address.");
        }

        // An absent name stays null and skips validation, so the webhook's own name is used.
        var username = Read(DiscordConfigKeys.Username);
        if (username is not null && !WebhookUsername.IsValid(username))
        {
            throw Invalid($"The name is not 1 to {WebhookUsername.MaxLength} characters, or holds a word Discord refuses.");
        }

        return new DiscordClientOptions(webhook, username);
    }

    /// <summary>What the connection form shows for the webhook: the value as saved, or empty.</summary>
    public string? ReadWebhookText() => Read(DiscordConfigKeys.WebhookUrl);

    /// <summary>Reads a notification's saved options: only its own message, which may be absent.</summary>
    public NotificationOptions ReadNotifications() => new(Read(DiscordConfigKeys.MessageTemplate));

    /// <summary>Names a settings error in the same form as the ones the refusal checks raise.</summary>
    private static InvalidOperationException Invalid(string message)
        => new("Discord: " + message);

    /// <summary>The saved value for a key, or null when none was set.</summary>
    private string? Read(string key)
    {
        // Blank values read as null, and the others are trimmed, so a template of spaces counts as
        // no template.
        var value = _configuration["integration:" + PluginId + ":" + key];
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
