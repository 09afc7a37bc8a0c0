// Stands in for Discord's webhook API: it answers the two requests the plugin makes, so an
// HttpClient built on it reaches no network.
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace StandIns;

/// <summary>A message the stand-in accepted, as a webhook's channel would show it.</summary>
public sealed record StandInMessage(string Id, string WebhookId, string? Username, string Content);

/// <summary>
/// Answers as Discord's webhook API does for the webhooks it is given (id to token): it posts a
/// message, reads a webhook, and limits each webhook to five messages in two seconds.
/// </summary>
public sealed class DiscordStandIn(IReadOnlyDictionary<string, string> webhooks, TimeProvider time)
    : HttpMessageHandler
{
    /// <summary>How many messages one webhook takes within <see cref="Window" />.</summary>
    private const int MessagesPerWindow = 5;

    /// <summary>The span the rate limit counts messages over.</summary>
    private static readonly TimeSpan Window = TimeSpan.FromSeconds(2);

    /// <summary>Guards the messages and the rate windows.</summary>
    private readonly Lock _gate = new();

    /// <summary>When each webhook's recent messages were accepted, oldest first.</summary>
    private readonly Dictionary<string, Queue<DateTimeOffset>> _recent = [];

    /// <summary>Every message accepted, in order.</summary>
    private readonly List<StandInMessage> _messages = [];

    /// <summary>How many requests reached the stand-in.</summary>
    private int _requests;

    /// <summary>Every message accepted, in order.</summary>
    public IReadOnlyList<StandInMessage> Messages
    {
        get
        {
            lock (_gate)
            {
                return [.. _messages];
            }
        }
    }

    /// <summary>How many requests reached the stand-in.</summary>
    public int Requests => _requests;

    /// <inheritdoc />
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Interlocked.Increment(ref _requests);
        var response = await AnswerAsync(request, ct);
        response.RequestMessage = request;
        return response;
    }

    /// <summary>The answer Discord gives to one request.</summary>
    private async Task<HttpResponseMessage> AnswerAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var address = request.RequestUri!;
        if (address.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries) is not
                ["api", "v10", "webhooks", var id, var token] ||
            !webhooks.TryGetValue(id, out var known) || known != token)
        {
            return Json(HttpStatusCode.NotFound, new { message = "Unknown Webhook", code = 10015 });
        }

        if (request.Method == HttpMethod.Get)
        {
            return Json(HttpStatusCode.OK, new { id, name = "webhook " + id });
        }

        if (request.Method != HttpMethod.Post)
        {
            return new HttpResponseMessage(HttpStatusCode.MethodNotAllowed);
        }

        using var body = JsonDocument.Parse(await request.Content!.ReadAsStringAsync(ct));
        var content = body.RootElement.TryGetProperty("content", out var text) ? text.GetString() : null;
        var username = body.RootElement.TryGetProperty("username", out var name) ? name.GetString() : null;
        if (string.IsNullOrEmpty(content))
        {
            return Json(HttpStatusCode.BadRequest, new { message = "Cannot send an empty message", code = 50006 });
        }

        lock (_gate)
        {
            var now = time.GetUtcNow();
            var recent = _recent.TryGetValue(id, out var queue) ? queue : _recent[id] = new Queue<DateTimeOffset>();
            while (recent.Count > 0 && now - recent.Peek() >= Window)
            {
                recent.Dequeue();
            }

            if (recent.Count >= MessagesPerWindow)
            {
                var left = recent.Peek() + Window - now;
                // Rounded up, so waiting the time given always finds the window passed.
                var limited = Json(HttpStatusCode.TooManyRequests,
                    new { retry_after = Math.Ceiling(left.TotalMilliseconds) / 1000, global = false });
                limited.Headers.RetryAfter =
                    new RetryConditionHeaderValue(TimeSpan.FromSeconds(Math.Ceiling(left.TotalSeconds)));
                return limited;
            }

            recent.Enqueue(now);
            var message = new StandInMessage((_messages.Count + 1).ToString(), id, username, content);
            _messages.Add(message);
            // Without wait=true Discord sends the message and answers with no body.
            return address.Query.Contains("wait=true")
                ? Json(HttpStatusCode.OK, new { id = message.Id, content, webhook_id = id })
                : new HttpResponseMessage(HttpStatusCode.NoContent);
        }
    }

    /// <summary>An answer with a JSON body.</summary>
    private static HttpResponseMessage Json(HttpStatusCode status, object body)
        => new(status) { Content = JsonContent.Create(body) };
}
