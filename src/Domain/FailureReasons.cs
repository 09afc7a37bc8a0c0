using System.Globalization;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Discord.Domain;

/// <summary>
/// The one place a failure reason's text is written.
/// </summary>
/// <remarks>
/// A delivery reports each failed attempt under a reason. Those reasons are part of what a running
/// install remembers, so they are fixed here rather than re-derived in each module: a second
/// writer could drift, and a reason nobody else knows is one the system cannot act on.
/// </remarks>
public static class FailureReasons
{
    /// <summary>Discord asked the caller to slow down, so a wait and another attempt can follow.</summary>
    public const string RateLimited = "rate_limited";

    /// <summary>A 503, which means the request was stopped before it reached Discord's route.</summary>
    public const string ServiceUnavailable = "service_unavailable";

    /// <summary>The request may have reached Discord, so a success was not observed.</summary>
    public const string OutcomeUnknown = "outcome_unknown";

    /// <summary>An answer arrived that was not in the shape of Discord's API.</summary>
    public const string UnreadableAnswer = "unreadable_answer";

    /// <summary>Discord refused the request, with no error code to narrow the refusal.</summary>
    public const string Refused = "refused";

    /// <summary>
    /// A worker is already delivering this event, so today's attempt does nothing: letting two
    /// workers both call would record the message twice.
    /// </summary>
    public const string DeliveryInProgress = "delivery_in_progress";

    /// <summary>There is no webhook address to post to.</summary>
    public const string NotConfigured = "not_configured";

    /// <summary>The control plane's one-shot store could not be opened this pass.</summary>
    public const string StoreUnavailable = "store_unavailable";

    /// <summary>
    /// The event queued for a person Discord cannot reach, so no attempt was possible. Unlike the
    /// others this is the same on every pass until the event arrives for someone it can reach.
    /// </summary>
    public const string AudienceNotSupported = "audience_not_supported";

    /// <summary>
    /// What a refusal carrying Discord's own error code is written as, ahead of the code. Pinned
    /// in one place so every worker records it in the same shape.
    /// </summary>
    private const string RefusalPrefix = "discord_";

    /// <summary>The reason a delivery records for one failed attempt.</summary>
    public static string Of(DiscordApiException failure)
    {
        // Each kind maps to exactly one fixed reason.
        ArgumentNullException.ThrowIfNull(failure);

        // A refusal carrying code 10015 is written "discord_10015". The invariant culture keeps
        // the digits free of group separators. An unlisted kind throws rather than being recorded
        // under some reason.
        return failure.Kind switch
        {
            DiscordFailureKind.RateLimited => RateLimited,
            DiscordFailureKind.Unavailable => ServiceUnavailable,
            DiscordFailureKind.Uncertain => OutcomeUnknown,
            DiscordFailureKind.UnreadableAnswer => UnreadableAnswer,
            DiscordFailureKind.Refused =>
                failure.ErrorCode is { } code
                    ? RefusalPrefix + code.ToString(CultureInfo.InvariantCulture)
                    : Refused,
            _ => throw new ArgumentOutOfRangeException(nameof(failure), failure.Kind, "Unknown failure kind.")
        };
    }
}
