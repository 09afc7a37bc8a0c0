namespace Renrelia.Hostpanel.Plugins.Discord.Domain.Enums;

/// <summary>
/// What a failed Discord request means for whether it is worth sending again. A delivery retries on
/// the kinds that might succeed later and stops on the others, and a check reports whether the
/// webhook answered at all, which says nothing about whether this caller may post to it.
/// </summary>
public enum DiscordFailureKind
{
    /// <summary>Discord asked the caller to slow down; a later attempt can succeed.</summary>
    RateLimited,

    /// <summary>
    /// The request was stopped before it had any point in Discord's route (HTTP 503), so
    /// the webhook saw nothing and a later attempt can succeed. Kept apart from
    /// <see cref="Uncertain" />: the two answer different questions, and only this one can say the
    /// message never left.
    /// </summary>
    Unavailable,

    /// <summary>
    /// The outcome could not be read: a server fault, a timeout, or a connection that failed part
    /// way. The request may have been made, so a later attempt can succeed too, but a reported
    /// success is not known.
    /// </summary>
    Uncertain,

    /// <summary>
    /// The answer arrived but was not in the shape of Discord's API, so nothing was learned about the
    /// outcome. It says so rather than pretending to be <see cref="Uncertain" />.
    /// </summary>
    UnreadableAnswer,

    /// <summary>
    /// Discord refused the request outright: the webhook is gone, the credential is wrong, or the
    /// call is not allowed. A later attempt with the same request cannot succeed.
    /// </summary>
    Refused
}
