using Hostpanel.Sdk.PluginRuntime;
using Hostpanel.Sdk.Plugins.Http;
using Microsoft.Extensions.Configuration;
using Renrelia.Hostpanel.Plugins.Discord.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Discord.Domain;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Discord.Infrastructure;
using Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Configuration;

namespace Renrelia.Hostpanel.Plugins.Discord;

/// <summary>
/// The class the control plane creates: it delivers an event's message to the admin's webhook once,
/// and checks the webhook for the settings form.
/// </summary>
public sealed class DiscordPlugin(IConfiguration configuration, HttpClient http, PluginHttp pluginHttp,
    IDurableStore store, TimeProvider time)
{
    /// <summary>
    /// Sends the event's message: null when it has gone out, on this pass or an earlier one,
    /// otherwise the <see cref="FailureReasons" /> text for why it did not on this pass.
    /// </summary>
    public async Task<string?> DeliverAsync(string eventId, string text, string? number, string? link,
        IEnumerable<string> secrets, CancellationToken ct)
    {
        var reader = new DiscordSettingsReader(configuration);
        DiscordClientOptions options;
        try
        {
            options = reader.ReadClient();
        }
        catch (InvalidOperationException)
        {
            return FailureReasons.NotConfigured;
        }

        var lockKey = DeliveryKeys.Lock(eventId, options.Webhook.Id);
        var doneKey = DeliveryKeys.Done(eventId, options.Webhook.Id);
        if (!await store.TryAddAsync(lockKey, eventId, ct))
        {
            return await store.ContainsAsync(doneKey, ct) ? null : FailureReasons.DeliveryInProgress;
        }

        var done = false;
        try
        {
            var body = MessageSafety.Clean(
                MessageTemplate.Render(reader.ReadNotifications().Template, MessageTemplate.Default, text, number,
                    link),
                secrets);
            IDiscordApi api = new DiscordApiClient(http, pluginHttp, options, time);
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    var sent = await api.ExecuteAsync(body, ct);
                    // The message is out, so its proof is stored even when the caller gives up now.
                    await store.TryAddAsync(doneKey, sent.Id, CancellationToken.None);
                    done = true;
                    return null;
                }
                catch (DiscordApiException failure) when (attempt < RetryDelays.MaxSendAttempts &&
                                                          failure.Kind is DiscordFailureKind.RateLimited
                                                              or DiscordFailureKind.Unavailable
                                                              or DiscordFailureKind.Uncertain &&
                                                          RetryDelays.Before(attempt, failure.RetryAfter) is { } wait)
                {
                    await Task.Delay(wait, time, ct);
                }
                catch (DiscordApiException failure)
                {
                    return FailureReasons.Of(failure);
                }
            }
        }
        finally
        {
            if (!done)
            {
                // Released whatever ended the pass, so a later pass can try the event again.
                await store.RemoveAsync(lockKey, CancellationToken.None);
            }
        }
    }

    /// <summary>Checks that the saved webhook still answers; the failure's message is what the settings form shows.</summary>
    /// <exception cref="InvalidOperationException">Thrown when the saved settings are not valid.</exception>
    /// <exception cref="DiscordApiException">Thrown when the webhook did not answer with a success.</exception>
    public async Task CheckAsync(CancellationToken ct)
    {
        IDiscordApi api = new DiscordApiClient(http, pluginHttp, new DiscordSettingsReader(configuration).ReadClient(),
            time);
        await api.CheckWebhookAsync(ct);
    }
}
