namespace Renrelia.Hostpanel.Plugins.Discord.Domain;

/// <summary>
/// What one notification reads: for now only the message as its recipient set it, or nothing.
/// </summary>
/// <remarks>
/// A notification row may set a template to replace the default wording. An empty template
/// is the absence of a choice, so it reads back as null rather than as a template with nothing in
/// it: that is what lets the default be a template instead of a second code path.
/// </remarks>
public sealed record NotificationOptions(string? Template);
