namespace Renrelia.Hostpanel.Plugins.Discord.Domain;

/// <summary>
/// The rules a webhook name passes before it is used as a message's visible name.
/// </summary>
/// <remarks>
/// The name is sent in each message's body, which Discord applies as the visible name. Discord
/// refuses a name that breaks these rules on every call, so a saved name that breaks them would
/// make every delivery fail. Refusing it here is the difference between a configuration that says
/// it is wrong and a message that silently never arrives.
/// </remarks>
public static class WebhookUsername
{
    /// <summary>How long a webhook name may be, per Discord's own limit.</summary>
    public const int MaxLength = 80;

    /// <summary>
    /// The words Discord refuses anywhere in a name, matched in any case.
    /// </summary>
    private static readonly string[] ForbiddenWords = ["discord", "clyde"];

    /// <summary>True when the name is one Discord will accept for a webhook.</summary>
    public static bool IsValid(string name)
    {
        // The reader never passes null, because a blank setting becomes null before this point.
        ArgumentNullException.ThrowIfNull(name);

        // Length counts UTF-16 units, from 1 to 80. The words are matched as substrings in any
        // case, so "MyDiscordBot" is refused.
        return name.Length is > 0 and <= MaxLength &&
               !name.Any(char.IsControl) &&
               !ForbiddenWords.Any(word => name.Contains(word, StringComparison.OrdinalIgnoreCase));
    }
}
