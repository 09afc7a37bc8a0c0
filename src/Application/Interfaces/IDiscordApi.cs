using Renrelia.Hostpanel.Plugins.Discord.Domain;

namespace Renrelia.Hostpanel.Plugins.Discord.Application.Interfaces;

/// <summary>
/// The two calls a delivery and a settings check make to Discord's webhook API.
/// </summary>
public interface IDiscordApi
{
    /// <summary>Posts one message to the webhook and returns the message Discord created.</summary>
    /// <exception cref="Domain.Exceptions.DiscordApiException">Thrown when Discord did not confirm the message.</exception>
    Task<SentMessage> ExecuteAsync(string content, CancellationToken ct);

    /// <summary>Asks Discord whether the webhook still answers, for the settings form's check.</summary>
    /// <exception cref="Domain.Exceptions.DiscordApiException">Thrown when the webhook did not answer with a success.</exception>
    Task CheckWebhookAsync(CancellationToken ct);
}
