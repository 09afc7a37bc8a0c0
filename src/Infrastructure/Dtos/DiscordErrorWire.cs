using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Dtos;

/// <summary>
/// The error Discord returns with a non-success answer. Both fields are optional in Discord's API;
/// the status code, which always arrives, classifies the failure.
/// </summary>
internal sealed class DiscordErrorWire
{
    /// <summary>
    /// Discord's own error code, as a number. Discord names this `code`: what this maps it to
    /// carries the provider's own meaning and is not part of this plugin's API.
    /// </summary>
    [JsonPropertyName("code")]
    public int? Code { get; set; }

    /// <summary>
    /// How many seconds to wait, as given in a rate-limited answer. Discord sends this as a
    /// floating-point number of seconds (for example <c>1.5</c>), so the field type has to hold
    /// fractions: a whole-number type rejects that answer, and the backoff is left
    /// with nothing to honour.
    /// </summary>
    [JsonPropertyName("retry_after")]
    public double? RetryAfter { get; set; }

    /// <summary>True when the rate limit is the whole account's rather than this webhook's.</summary>
    [JsonPropertyName("global")]
    public bool? Global { get; set; }
}
