using System.Text.RegularExpressions;

namespace Renrelia.Hostpanel.Plugins.Discord.Domain;

/// <summary>
/// A message as an admin wrote it: the words, with named spots where the generated text goes.
/// Which is how one configured message carries events whose words are not the same.
/// </summary>
/// <remarks>
/// A template holds only the spots it names and reads no account, client, or service: every value
/// is handed in by the caller, already known to be safe to say. The text produced
/// still goes through <see cref="MessageSafety" /> afterwards, which is what keeps a value an admin
/// pasted in from a system with its own limits from being sent over. An empty template keeps the
/// message exactly as it was, so configuring nothing changes nothing.
/// </remarks>
public static class MessageTemplate
{
    /// <summary>
    /// Where the message's own words go. Always present: a message with no words of its own has
    /// nothing to say.
    /// </summary>
    public const string TextToken = "{text}";

    /// <summary>
    /// Where a quote's reference number goes. An event whose payload carries no quote renders
    /// this as an empty string: the template is written by hand and has no way of knowing a quote
    /// may be absent, so the message is allowed to lose the reference rather than be refused.
    /// </summary>
    public const string NumberToken = "{number}";

    /// <summary>
    /// Where the message's link goes, on the same terms as <see cref="NumberToken" />. This only
    /// works on a transport that shows links: every transport that does not says so in its own
    /// help text, and a template full of tokens written for one that does is not repaired for it.
    /// </summary>
    public const string LinkToken = "{link}";

    /// <summary>
    /// What a message says when nothing is configured: its words, then its link.
    /// </summary>
    /// <remarks>
    /// Kept as a template rather than as two strings picked between, so the merge itself is the one
    /// thing under test: a message does not change shape because no one chose a format.
    /// </remarks>
    public const string Default = TextToken + " " + LinkToken;

    /// <summary>Every token, so anything else written between braces is caught rather than sent.</summary>
    private static readonly Regex Token = new(@"\{(?:text|number|link)\}",
        RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// Writes the message, using the admin's template when there is one.
    /// </summary>
    /// <remarks>
    /// The tokens are taken in one pass, so a value that itself reads as a token is not expanded a
    /// second time. A template that ends up saying nothing at all falls back to the words alone,
    /// which is what an over-zealous template would otherwise lose entirely.
    /// </remarks>
    public static string Render(string? template, string fallback, string text, string? number, string? link)
    {
        // The template and the optional values may be null; the fallback and the text may not.
        ArgumentNullException.ThrowIfNull(fallback);
        ArgumentNullException.ThrowIfNull(text);

        // A whitespace-only template counts as none, so the caller's fallback is used.
        var chosen = string.IsNullOrWhiteSpace(template) ? fallback : template;

        // All tokens are replaced in one pass, so text containing "{link}" stays literal. With
        // "{text} {link}" and no link, "hello " trims to "hello".
        var message = Token.Replace(chosen, match => ValueOf(match.Value, text, number, link)).Trim();
        // A template such as "{number}" with no number comes out empty and falls back to the bare
        // text.
        return message.Length > 0 ? message : text;
    }

    /// <summary>What a matched token is replaced with.</summary>
    private static string ValueOf(string token, string text, string? number, string? link) => token switch
    {
        TextToken => text,
        NumberToken => number ?? string.Empty,
        LinkToken => link ?? string.Empty,
        _ => throw new InvalidOperationException("The pattern matched a token the template does not define.")
    };
}
