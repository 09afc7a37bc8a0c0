using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Dtos;

/// <summary>
/// What a message may ping. `parse: []` is an empty allow, so nothing in the text pings anyone,
/// which is what a message this plugin writes is expected to do.
/// </summary>
internal sealed class DiscordAllowedMentionsWire
{
    /// <summary>The kinds of mention Discord pings may come from. Empty: none.</summary>
    [JsonPropertyName("parse")]
    public IReadOnlyList<string> Parse { get; set; } = [];
}
