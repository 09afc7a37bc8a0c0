using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Discord.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Discord.Domain;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Dtos;
using Hostpanel.Sdk.Plugins.Http;

namespace Renrelia.Hostpanel.Plugins.Discord.Infrastructure;

/// <summary>
/// The HTTP edge in front of Discord: it POSTs one webhook and reads the created
/// message. Every request goes out through <see cref="PluginHttp"/>, with its timeout, its check of
/// the final host, and its bound on the answer's size.
/// </summary>
/// <remarks>
/// The request is sent without echoing the webhook address into any failure: a failing request is
/// reported under a fixed operation name, with no address or payload inside it. That limits what a
/// log can expose and keeps the reason identical for a refused address and a refused request.
/// `?wait=true` is added to the execute request so Discord answers with the created message. The
/// only visible name sent is the one the admin chose (see <c>DiscordExecuteWire</c>).
/// </remarks>
internal sealed class DiscordApiClient(HttpClient http, PluginHttp pluginHttp, DiscordClientOptions options,
    TimeProvider time) : IDiscordApi
{
    /// <summary>A message asked to be sent.</summary>
    private const string ExecuteOperation = "execute webhook";

    /// <summary>A check of whether the address still answers.</summary>
    private const string CheckOperation = "read webhook";

    /// <summary>
    /// The client name Discord asks every caller to send: a link that explains the caller, and a
    /// version. Applied to every request because it marks the traffic as this plugin.
    /// </summary>
    private const string UserAgent = "DiscordBot (https://notifier.example, 1.0.0)";

    /// <inheritdoc />
    public async Task<SentMessage> ExecuteAsync(string content, CancellationToken ct)
    {
        // A null Username is left out of the body, so the webhook's own name shows; flags and
        // allowed mentions keep their defaults (no embeds, no pings).
        var wire = new DiscordExecuteWire
        {
            Content = content,
            Username = options.Username
        };

        // The address is rebuilt from the parsed id and token, never from the saved text, so a
        // send always goes to the pinned API host.
        var address = DiscordEndpoint.Execute(options.Webhook);
        var request = new HttpRequestMessage(HttpMethod.Post, address)
        {
            Content = JsonContent.Create(wire)
        };

        try
        {
            // An answer was read and validated, so a missing identifier means this plugin could
            // not use it. Delivery never treats that as withheld.
            var message = Read<DiscordMessageWire>(await SendAsync(request, address, ExecuteOperation, ct),
                ExecuteOperation);
            // An empty id or one with any non-digit, such as "12a", counts as unreadable. The 200
            // is passed because the answer itself was a success.
            if (string.IsNullOrEmpty(message.Id) || !message.Id.All(char.IsAsciiDigit))
            {
                throw new DiscordApiException(ExecuteOperation, DiscordFailureKind.UnreadableAnswer,
                    (int)HttpStatusCode.OK);
            }

            // A message identifier is a whole number in Discord's API, so a non-numeric one is
            // rejected as above instead of being kept.
            return new SentMessage(message.Id);
        }
        finally
        {
            // Disposed on both paths, which also releases the JSON content attached to the
            // request.
            request.Dispose();
        }
    }

    /// <inheritdoc />
    public async Task CheckWebhookAsync(CancellationToken ct)
    {
        // The check is a plain GET of the webhook; any non-success answer raises the same
        // classified failure a send would.
        var address = DiscordEndpoint.Webhook(options.Webhook);
        var request = new HttpRequestMessage(HttpMethod.Get, address);

        try
        {
            // The body of a successful check is read and discarded; only the absence of a failure
            // matters.
            await SendAsync(request, address, CheckOperation, ct);
        }
        finally
        {
            request.Dispose();
        }
    }

    /// <summary>Reads one JSON object out of an answer.</summary>
    /// <remarks>Throws <see cref="DiscordApiException" /> when the answer is not one.</remarks>
    private static T Read<T>(byte[] answer, string operation) where T : class
    {
        try
        {
            // A body that is the JSON literal null deserializes to null, and is reported the same
            // way as malformed JSON.
            return JsonSerializer.Deserialize<T>(answer) ??
                   throw new DiscordApiException(operation, DiscordFailureKind.UnreadableAnswer);
        }
        catch (JsonException)
        {
            throw new DiscordApiException(operation, DiscordFailureKind.UnreadableAnswer);
        }
    }

    /// <summary>Reads an error body's fields, or null when the body is not one.</summary>
    private static DiscordErrorWire? ErrorOf(byte[] answer)
    {
        try
        {
            // A JSON null body also gives null here, so the caller sees no error code in either
            // case.
            return JsonSerializer.Deserialize<DiscordErrorWire>(answer);
        }
        catch (JsonException)
        {
            // A failure the plugin cannot read is still a failure; the status code classifies it.
            return null;
        }
    }

    /// <summary>Maps a Discord status to a coarse meaning.</summary>
    private static DiscordFailureKind KindOf(HttpStatusCode status) => (int)status switch
    {
        429 => DiscordFailureKind.RateLimited,
        // 503 holds for a request stopped before it had any point in Discord's route, so it is
        // the one failure that names the message never having left.
        503 => DiscordFailureKind.Unavailable,
        >= 400 and < 500 => DiscordFailureKind.Refused,
        // Any other answer, a server fault among them: the request may still land, so a success
        // there is not known.
        _ => DiscordFailureKind.Uncertain
    };

    /// <summary>Keeps a wire value's wait usable, or drops it to null.</summary>
    /// <remarks>
    /// Discord sends <c>retry_after</c> as a number of seconds, and a JSON number can be a
    /// negative or an infinite value that <see cref="TimeSpan.FromSeconds(double)" /> rejects or
    /// overflows, which would surface as a spurious <c>ArgumentOutOfRangeException</c>. The wait
    /// is clamped to a day so a wild value does not stall the loop for longer either.
    /// </remarks>
    private static TimeSpan? SecondsOf(double? seconds)
    {
        // NaN, infinity and negative values give null. For example, 1.5 gives 1.5 s, and 200000 is
        // clamped to 86400 s (one day).
        return seconds is not null && !double.IsNaN(seconds.Value) && !double.IsInfinity(seconds.Value) &&
               seconds.Value >= 0.0
            ? TimeSpan.FromSeconds(Math.Min(seconds.Value, TimeSpan.FromDays(1).TotalSeconds))
            : null;
    }

    /// <summary>Sends a request and returns a successful answer, or raises the matching failure.</summary>
    /// <remarks>
    /// For a rate limit the wait in the body is read first and the header stands in when the body
    /// has none; any other failure reads the header alone.
    /// </remarks>
    private async Task<byte[]> SendAsync(HttpRequestMessage request, Uri address, string operation,
        CancellationToken ct)
    {
        // Discord's API returns JSON; a body Accept only shapes the answer.
        request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        // Each call builds a fresh request, so these headers are added once per request. The value
        // is added as written, without the typed header's parsing.
        request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);

        try
        {
            // The using disposes the response on every path out of the try, the throw included.
            using var response = await pluginHttp.SendAsync(http, request, DiscordEndpoint.Timeout, ct);
            // The final host is checked before any of the body is read.
            PluginHttp.EnsureFinalHost(response, address);
            // Error bodies are read under the same size bound and the same timeout as successful
            // ones.
            var answer = await pluginHttp.ReadBoundedAsync(response, DiscordEndpoint.MaxAnswerBytes,
                DiscordEndpoint.Timeout, ct);

            if (response.IsSuccessStatusCode)
            {
                return answer;
            }

            // A null here leaves both the error code and the body's wait absent, so classification
            // rests on the status alone.
            var error = ErrorOf(answer);
            var kind = KindOf(response.StatusCode);
            // A wait can come in two places. Applied to every failure, not only a rate limit, so a
            // delivery with reasons to retry can also honour a wait from Discord.
            var retryAfter = kind == DiscordFailureKind.RateLimited
                ? SecondsOf(error?.RetryAfter) ?? RetryAfterOf(response)
                : RetryAfterOf(response);

            // A refusal without a code becomes plain "refused" in FailureReasons; with one, it
            // becomes "discord_" followed by the code.
            throw new DiscordApiException(operation, kind, (int)response.StatusCode, error?.Code, retryAfter);
        }
        catch (PluginHttpException)
        {
            // The caught exception is not attached as an inner one, so nothing it carries reaches
            // this failure's text.
            throw new DiscordApiException(operation, kind: DiscordFailureKind.Refused);
        }
    }

    /// <summary>Reads how long an answer asks a caller to wait before the next attempt.</summary>
    /// <remarks>
    /// Discord keeps the two header formats, so both are read: a number of seconds, and the HTTP
    /// date form some servers send instead.
    /// </remarks>
    private TimeSpan? RetryAfterOf(HttpResponseMessage response)
    {
        // The seconds form (Delta) is taken first; the date form is read only when no delta was
        // sent.
        var retryAfter = response.Headers.RetryAfter;

        if (retryAfter?.Delta is { } delta)
        {
            // A negative delta is treated as "retry now" rather than passed on as a negative wait.
            return delta < TimeSpan.Zero ? TimeSpan.Zero : delta;
        }

        if (retryAfter?.Date is { } at)
        {
            // Measured against the injected clock. A date 10 s ahead gives 10 s, and a date
            // already past gives zero.
            var wait = at - time.GetUtcNow();
            return wait < TimeSpan.Zero ? TimeSpan.Zero : wait;
        }

        return null;
    }
}
