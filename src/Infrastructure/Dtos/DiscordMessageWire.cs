using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Dtos;

/// <summary>
/// What a created message comes back as. Only the identifier is read, because that is the only
/// one the proof of a send is made of: the rest of Discord's message is never stored here,
/// so a change to it cannot reach what this plugin writes.
/// </summary>
internal sealed class DiscordMessageWire
{
    /// <summary>The identifier Discord gave the message. Null when the answer did not carry it.</summary>
    [JsonPropertyName("id")]
    public string? Id { get; set; }
}
