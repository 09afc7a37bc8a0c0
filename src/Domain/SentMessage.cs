namespace Renrelia.Hostpanel.Plugins.Discord.Domain;

/// <summary>
/// The message Discord created, as far as this plugin uses it: only the identifier, which is what
/// lets a send be read back afterwards. Anything else in the answer is not recorded.
/// </summary>
public sealed record SentMessage(string Id);
