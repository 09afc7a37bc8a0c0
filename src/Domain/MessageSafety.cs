using System.Text;
using System.Text.RegularExpressions;

namespace Renrelia.Hostpanel.Plugins.Discord.Domain;

/// <summary>
/// The last pass over a message's text before it leaves the system.
/// </summary>
/// <remarks>
/// A Discord webhook message displays only its <c>content</c> (no subject, no embeds), so
/// this works on that one string. A message built from account values already withholds the
/// secrets; this second pass covers the values that arrive already rendered, which is all a
/// webhook body. Internal notes are never a source: the correlation id is derived under
/// another purpose's use and never joins a built string, and no error's detail is a message
/// argument, which the SDK pins by test.
/// </remarks>
public static class MessageSafety
{
    /// <summary>Discord's per-message content limit, in characters.</summary>
    /// <remarks>
    /// The bound is on the submitted text rather than on what clients display, so a message
    /// inside this limit can be rendered shortened: treat that as Discord behaviour, not as
    /// a cleaning step here. A longer message is cut at the tail.
    /// </remarks>
    public const int MaxBodyLength = 2000;

    /// <summary>What stands where a value was removed.</summary>
    public const string Redacted = "[redacted]";

    /// <summary>Values shorter than this are not looked for anywhere in the text.</summary>
    /// <remarks>
    /// Eight characters keeps the replacement safe to run over every body a delivery
    /// builds: no known secret can be one of the word-like values (a role name, an
    /// event word) shorter than that. A secret that short never reaches the check:
    /// it was refused where it was stored, for being under eight characters.
    /// </remarks>
    private const int MinSecretLength = 8;

    /// <summary>The fewest digits a card number has.</summary>
    private const int MinCardDigits = 13;

    /// <summary>The most digits a card number has.</summary>
    private const int MaxCardDigits = 19;

    /// <summary>Digit runs that may carry separators between the digits.</summary>
    /// <remarks>Only the shapes a card number is written in draw a match.</remarks>
    private static readonly Regex DigitRun = new(
        @"(?<![0-9])[0-9](?:[ -]?[0-9]){12,18}(?![0-9])",
        RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(200));

    /// <summary>Cleans the text of the values named, then the runs that are card numbers.</summary>
    /// <remarks>
    /// The card pass covers every body, whatever produced it. The only digit run that is
    /// replaced is one that passes the card checksum, which is what keeps a long invoice or
    /// order number from being taken for a card.
    /// </remarks>
    public static string Clean(string body, IEnumerable<string> secrets)
    {
        // Both arguments are required; an empty body passes through every step unchanged.
        ArgumentNullException.ThrowIfNull(body);
        ArgumentNullException.ThrowIfNull(secrets);

        // Each value is removed on its own: a value that names a secret is wherever it
        // appears, on whichever line, with or without the words around it.
        var cleaned = body;
        // Secrets are replaced before the card pass. Cutting to the length limit comes last, so a
        // value split by the cut cannot slip past the replacement.
        foreach (var secret in secrets)
        {
            // Null entries and values under 8 characters are skipped; a 7-character value is never
            // searched for.
            if (secret is not null && secret.Length >= MinSecretLength)
            {
                // The match is ordinal and case-sensitive, and every occurrence is replaced.
                cleaned = cleaned.Replace(secret, Redacted, StringComparison.Ordinal);
            }
        }

        // The card pass has no known values to look for: a card number's length and its
        // checksum are what identify one. Each run is decided on its own, so a number
        // beside a card number is left as it was.
        cleaned = DigitRun.Replace(cleaned, match => IsCardNumber(match.Value) ? Redacted : match.Value);

        // Discord message's content is capped at 2000 characters by the API
        // itself; cut it here at the boundary so a long body lands
        // shortened rather than Discord rejecting the send.
        return cleaned.Length > MaxBodyLength ? cleaned[..MaxBodyLength] : cleaned;
    }

    /// <summary>Decides whether a run is a card number: it has a card's length and it passes its checksum.</summary>
    /// <remarks>
    /// The separators do not count towards the length, so the same number is one run whether it is
    /// typed in fours or with none. The checksum is what keeps a long reference of any other shape
    /// (an invoice, an order, a transaction in another system) from being taken for a card to hide.
    /// </remarks>
    private static bool IsCardNumber(string run)
    {
        // Separators are dropped, so "1234 5678…" and "12345678…" are checked as the same digits.
        var digits = new StringBuilder(run.Length);
        foreach (var character in run)
        {
            if (char.IsAsciiDigit(character))
            {
                digits.Append(character);
            }
        }

        // The length counts digits only, never the separators.
        if (digits.Length is < MinCardDigits or > MaxCardDigits)
        {
            return false;
        }

        var sum = 0;
        var doubleDigit = false;
        // Digits are walked from the rightmost one, which is never doubled.
        for (var index = digits.Length - 1; index >= 0; index--)
        {
            var digit = digits[index] - '0';
            // Every second digit from the right is doubled.
            if (doubleDigit)
            {
                digit *= 2;
                if (digit > 9)
                {
                    // A doubled value over 9 is reduced by 9. For example, 8 doubled is 16, which
                    // becomes 7, the sum of its digits.
                    digit -= 9;
                }
            }

            sum += digit;
            doubleDigit = !doubleDigit;
        }

        // Only a total that is a multiple of 10 counts as a card number.
        return sum % 10 == 0;
    }
}
