namespace Renrelia.Hostpanel.Plugins.Discord.Domain;

/// <summary>
/// How many attempts a delivery takes, and how long it waits before the next one.
/// </summary>
/// <remarks>
/// The backoff is a plain doubling, capped at a few seconds: one event is one message, and the
/// admin sees a bounded wait rather than one that grows without limit. A longer wait Discord asked
/// for within the cap is used instead, so asking slows the caller rather than letting a retry ignore it.
/// </remarks>
public static class RetryDelays
{
    /// <summary>How many times one event is tried before the attempt fails for good.</summary>
    public const int MaxSendAttempts = 3;

    /// <summary>The wait before the first retry, when nothing asked for a longer one.</summary>
    public static readonly TimeSpan InitialDelay = TimeSpan.FromSeconds(1);

    /// <summary>The longest wait between two attempts, asked for or not.</summary>
    /// <remarks>
    /// Discord's own <c>retry_after</c> is held to this as well: a longer one ends the attempts
    /// rather than stalling the loop.
    /// </remarks>
    public static readonly TimeSpan MaxDelay = TimeSpan.FromSeconds(5);

    /// <summary>
    /// How long to wait before <paramref name="retry" />, which counts from 1: the wait asked
    /// for, when there was one, otherwise the doubling capped at <see cref="MaxDelay" />.
    /// </summary>
    public static TimeSpan? Before(int retry, TimeSpan? retryAfter)
    {
        // Retries count from 1; zero or a negative number throws.
        ArgumentOutOfRangeException.ThrowIfLessThan(retry, 1);

        // For example, an asked 7 s exceeds the 5 s cap and gives null, meaning no further attempt
        // this pass.
        if (retryAfter is { } asked && asked > MaxDelay)
        {
            // A wait Discord asked for beyond the cap is not honoured: the remaining attempts
            // fail fast now instead of tying up a worker, and the next pass can retry.
            return null;
        }

        // This gives 1 s, 2 s, then 4 s, with 8 s capped to 5 s. The shift is capped at 16, so the
        // tick count cannot overflow a long for large retry numbers.
        var doubled = TimeSpan.FromTicks(Math.Min(
            InitialDelay.Ticks << Math.Min(retry - 1, 16),
            MaxDelay.Ticks));

        // An asked wait within the cap wins only when it is longer. On retry 1, asking for 3 s
        // gives 3 s, while asking for 0.5 s gives 1 s.
        return retryAfter is { } wait && wait > doubled ? wait : doubled;
    }
}
