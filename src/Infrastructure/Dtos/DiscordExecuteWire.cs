using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Dtos;

/// <summary>
/// The body of one webhook message as Discord's API expects it. Only the fields this plugin meant
/// to set are filled: everything else Discord supports is left out rather than left empty, so a
/// field cannot be sent that this plugin never reasoned about.
/// </summary>
/// <remarks>
/// A webhook message may carry its own visible name, which overrides the name the webhook was
/// given. The only name sent is the one the admin chose, <see cref="Username" />; when none was
/// chosen the field is left out and the webhook's own name shows. The reply is asked to carry the
/// created message back, because that identifier is the only way to read a sent Discord
/// message again.
/// </remarks>
internal sealed class DiscordExecuteWire
{
    /// <summary>
    /// Suppresses embed auto-expansion for the message only, so a bare
    /// URL in the text is not expanded into a title, description and thumbnail.
    /// </summary>
    public const int SuppressEmbeds = 1 << 2;

    /// <summary>The message's visible name; left out when none was chosen.</summary>
    [JsonPropertyName("username")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Username { get; set; }

    /// <summary>The visible text of the message.</summary>
    [JsonPropertyName("content")]
    public string Content { get; set; } = string.Empty;

    /// <summary>Which mentions may ping: none.</summary>
    [JsonPropertyName("allowed_mentions")]
    public DiscordAllowedMentionsWire AllowedMentions { get; set; } = new();

    /// <summary>
    /// Message bit flags. Set to <see cref="SuppressEmbeds" /> so the
    /// service does not auto-expand the event's link into a rich embed.
    /// </summary>
    [JsonPropertyName("flags")]
    public int Flags { get; set; } = SuppressEmbeds;
}
