using Renrelia.Hostpanel.Plugins.Discord.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Discord.Domain.Exceptions;

/// <summary>
/// A request to Discord that did not give a confirmed answer.
/// </summary>
public sealed class DiscordApiException : Exception
{
    /// <summary>Creates a new Discord failure, optionally carrying the service's own error code.</summary>
    /// <remarks>
    /// The message names the operation and the status, but no derived address, header, or
    /// body from Discord (which can be arbitrary HTML whose text may include a secret). The
    /// service's error code and the wait it asked for through its own header are plain identifiers
    /// (they say why the request was refused and are not the request), so they may sit in the
    /// message.
    /// </remarks>
    public DiscordApiException(string operation, DiscordFailureKind kind, int? statusCode = null,
        int? errorCode = null, TimeSpan? retryAfter = null)
        : base(Describe(operation, kind, statusCode, errorCode, retryAfter))
    {
        // The kind, the error code and the wait are kept as properties; everything else lives in
        // the message text.
        Kind = kind;
        ErrorCode = errorCode;
        RetryAfter = retryAfter;
    }

    /// <summary>What the failure means, so a caller does not parse the service's own wording.</summary>
    public DiscordFailureKind Kind { get; }

    /// <summary>Discord's own error code, when the answer carried one.</summary>
    public int? ErrorCode { get; }

    /// <summary>The wait Discord asked for before the next attempt, when it asked for one.</summary>
    public TimeSpan? RetryAfter { get; }

    /// <summary>
    /// Builds the human message for a failed call.
    /// </summary>
    private static string Describe(string operation, DiscordFailureKind kind, int? statusCode,
        int? errorCode, TimeSpan? retryAfter)
    {
        // A null status, as for a request that got no answer, reads "no response".
        var detail = statusCode is null ? "no response" : $"HTTP {statusCode}";
        if (errorCode is not null)
        {
            detail += $", code {errorCode}";
        }

        if (retryAfter is not null)
        {
            // The wait is rounded to whole seconds, so 2.6 s reads "3 s".
            detail += $", retry after {retryAfter.Value.TotalSeconds:0} s";
        }

        // For example: "Discord: execute webhook failed (RateLimited, HTTP 429, retry after 3 s)."
        return $"Discord: {operation} failed ({kind}, {detail}).";
    }
}
