using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Discord.Domain;

/// <summary>
/// The fixed shapes of the keys a delivery claims in the control plane's one-shot store
/// (<c>Hostpanel.Sdk.PluginRuntime.IDurableStore</c>).
/// </summary>
/// <remarks>
/// The names are part of what a running install remembers, so they are fixed here rather than
/// rewritten from memory at each call site: a typo where two sites disagree is a delivery
/// performed twice or not marked done. The prefixes also keep a delivery's keys apart from any
/// other key the control plane files.
/// </remarks>
public static class DeliveryKeys
{
    /// <summary>How many characters of the digest a key keeps: 40, comfortably clear of a collision.</summary>
    private const int HashLength = 40;

    /// <summary>
    /// The key recording that the event went out to the webhook: proof the Discord call is
    /// already made, which is why a crash after it must never repeat it.
    /// </summary>
    public static string Done(string eventId, string webhookId) => "done:" + Hash(eventId, webhookId);

    /// <summary>
    /// The key a delivery takes before it calls Discord, so two workers do not both call.
    /// </summary>
    public static string Lock(string eventId, string webhookId) => "lock:" + Hash(eventId, webhookId);

    /// <summary>Joins the two identifiers so no pair reads as another pair.</summary>
    /// <remarks>
    /// Both identifiers are URL-safe characters and the newline is not one, so the newline between
    /// them keeps <c>("a", "bc")</c> and <c>("ab", "c")</c> apart.
    /// </remarks>
    private static string Hash(string eventId, string webhookId)
    {
        // The newline separator makes ("a","bc") hash "a\nbc" and ("ab","c") hash "ab\nc", so the
        // two pairs differ.
        var material = Encoding.UTF8.GetBytes(eventId + "\n" + webhookId);
        var digest = SHA256.HashData(material);
        // SHA-256 gives 32 bytes, which is 64 hex characters; the first 40 (160 bits) are kept.
        // Lowercasing fixes the case, so one pair always yields one key. Done and Lock share this
        // hash and differ only by prefix.
        return Convert.ToHexString(digest).ToLowerInvariant()[..HashLength];
    }
}
