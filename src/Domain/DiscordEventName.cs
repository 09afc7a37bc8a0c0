namespace Renrelia.Hostpanel.Plugins.Discord.Domain;

/// <summary>
/// The bot's event for "a message went out": the one every notification's job runs as, whatever
/// the message is about. It carries no words of its own and leaves no state behind, and is
/// registered like the others, so the audit log can mark the deliveries that ran this way apart
/// from the messages people asked for.
/// </summary>
/// <remarks>
/// The name is kept apart from Hostpanel.Sdk.Events.EventNames: an event that crossed into a
/// provider's own vocabulary is refused, and this one has to be.
/// </remarks>
public static class DiscordEventName
{
    /// <summary>The event a queued message is delivered as.</summary>
    public const string Sent = "discord.sent";
}
