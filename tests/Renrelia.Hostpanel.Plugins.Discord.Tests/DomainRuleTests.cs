using Renrelia.Hostpanel.Plugins.Discord.Domain;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Discord.Tests;

/// <summary>The rules a delivery rests on, one test a rule.</summary>
public sealed class DomainRuleTests
{
    /// <summary>A webhook id and token of the shapes Discord issues.</summary>
    private const string Path = "/api/webhooks/123456789012345678/abcdefghijklmnopqrstuvwxyz";

    /// <summary>Only Discord's webhook addresses parse, and only their id and token are kept.</summary>
    [Theory]
    [InlineData(" https://discord.com" + Path + " ", true)]
    [InlineData("https://Discordapp.com:443/api/v10/webhooks/123456789012345678/abcdefghijklmnopqrstuvwxyz/", true)]
    [InlineData("http://discord.com" + Path, false)]
    [InlineData("https://discord.com:8443" + Path, false)]
    [InlineData("https://discord.com.example" + Path, false)]
    [InlineData("https://discord.com" + Path + "?thread_id=1", false)]
    [InlineData("https://discord.com/api/webhooks/12345/abcdefghijklmnopqrstuvwxyz", false)]
    public void Webhook_address_parses_only_in_discords_shape(string text, bool accepted)
    {
        Assert.Equal(accepted, DiscordWebhook.TryParse(text, out var webhook));
        Assert.Equal(accepted ? Path[14..] : null, webhook is null ? null : webhook.Id + "/" + webhook.Token);
    }

    /// <summary>A name is 1 to 80 characters, without control characters or a word Discord refuses.</summary>
    [Fact]
    public void Username_follows_discords_rules()
    {
        Assert.True(WebhookUsername.IsValid("Billing"));
        Assert.False(WebhookUsername.IsValid(""));
        Assert.False(WebhookUsername.IsValid(new string('a', 81)));
        Assert.False(WebhookUsername.IsValid("Bill\ning"));
        Assert.False(WebhookUsername.IsValid("MyDiscordBot"));
    }

    /// <summary>Tokens are replaced in one pass; a blank template or an empty result falls back.</summary>
    [Fact]
    public void Template_renders_tokens_once_and_falls_back()
    {
        Assert.Equal("#7 says {link} at",
            MessageTemplate.Render("#{number} says {text} at {link}", MessageTemplate.Default, "{link}", "7", null));
        Assert.Equal("hi https://x", MessageTemplate.Render("  ", MessageTemplate.Default, "hi", null, "https://x"));
        Assert.Equal("hi", MessageTemplate.Render("{number}", MessageTemplate.Default, "hi", null, null));
    }

    /// <summary>Named secrets and checksummed card numbers are removed, then the text is cut at 2000.</summary>
    [Fact]
    public void Safety_removes_secrets_and_cards_then_cuts()
    {
        Assert.Equal("key [redacted], short kept",
            MessageSafety.Clean("key s3cr3t-value, short kept", ["s3cr3t-value", "short"]));
        Assert.Equal("card [redacted], order 4111-1111-1111-1112",
            MessageSafety.Clean("card 4111-1111-1111-1111, order 4111-1111-1111-1112", []));
        Assert.Equal(MessageSafety.MaxBodyLength, MessageSafety.Clean(new string('a', 2500), []).Length);
    }

    /// <summary>Waits double up to the cap; a longer asked wait wins, and one past the cap ends the attempts.</summary>
    [Fact]
    public void Retry_waits_double_to_the_cap_and_honour_discord()
    {
        Assert.Equal(new double[] { 1, 2, 4, 5 },
            new[] { 1, 2, 3, 4 }.Select(retry => RetryDelays.Before(retry, null)!.Value.TotalSeconds));
        Assert.Equal(TimeSpan.FromSeconds(3), RetryDelays.Before(1, TimeSpan.FromSeconds(3)));
        Assert.Null(RetryDelays.Before(1, TimeSpan.FromSeconds(7)));
    }

    /// <summary>Each failure kind has its one reason, and a refusal's code is written into it.</summary>
    [Theory]
    [InlineData(DiscordFailureKind.RateLimited, null, "rate_limited")]
    [InlineData(DiscordFailureKind.Unavailable, null, "service_unavailable")]
    [InlineData(DiscordFailureKind.Uncertain, null, "outcome_unknown")]
    [InlineData(DiscordFailureKind.UnreadableAnswer, null, "unreadable_answer")]
    [InlineData(DiscordFailureKind.Refused, null, "refused")]
    [InlineData(DiscordFailureKind.Refused, 10015, "discord_10015")]
    public void Failure_reason_follows_the_kind(DiscordFailureKind kind, int? code, string reason)
    {
        Assert.Equal(reason, FailureReasons.Of(new DiscordApiException("execute webhook", kind, 400, code)));
    }

    /// <summary>One pair always gives one key; two pairs that join alike stay apart.</summary>
    [Fact]
    public void Delivery_keys_are_one_per_pair()
    {
        Assert.Equal(DeliveryKeys.Done("e1", "42"), DeliveryKeys.Done("e1", "42"));
        Assert.NotEqual(DeliveryKeys.Done("e1", "42"), DeliveryKeys.Lock("e1", "42"));
        Assert.NotEqual(DeliveryKeys.Lock("a", "bc"), DeliveryKeys.Lock("ab", "c"));
    }
}
