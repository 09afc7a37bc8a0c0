using Renrelia.Hostpanel.Plugins.Discord.Domain;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Discord.Tests;

/// <summary>The plugin's jobs, through <see cref="DiscordPlugin" /> as the control plane calls it.</summary>
public sealed class DiscordPluginTests
{
    /// <summary>A delivery posts the admin's template, cleaned, under the chosen name.</summary>
    [Fact]
    public async Task Delivery_reaches_discord_rendered_cleaned_and_named()
    {
        var host = new PluginHost(true, ("username", "Billing"), ("message_template", "{number}: {text}"));

        var reason = await host.Plugin.DeliverAsync("e1", "Paid by 4111 1111 1111 1111, key sk_live_0123456",
            "Q-7", null, ["sk_live_0123456"], CancellationToken.None);

        Assert.Null(reason);
        var message = Assert.Single(host.Discord.Messages);
        Assert.Equal(("Billing", "Q-7: Paid by [redacted], key [redacted]"), (message.Username, message.Content));
    }

    /// <summary>An event that went out is not posted again, and one claimed elsewhere is left to that worker.</summary>
    [Fact]
    public async Task Same_event_posts_once_and_a_held_lock_is_in_progress()
    {
        var host = new PluginHost(true);
        await host.Store.TryAddAsync(DeliveryKeys.Lock("e2", PluginHost.WebhookId), "elsewhere", CancellationToken.None);

        Assert.Null(await host.Plugin.DeliverAsync("e1", "hello", null, null, [], CancellationToken.None));
        Assert.Null(await host.Plugin.DeliverAsync("e1", "hello", null, null, [], CancellationToken.None));
        Assert.Equal(FailureReasons.DeliveryInProgress,
            await host.Plugin.DeliverAsync("e2", "hello", null, null, [], CancellationToken.None));
        Assert.Single(host.Discord.Messages);
    }

    /// <summary>A rate-limited message goes out on the attempt after the wait Discord asked for.</summary>
    [Fact]
    public async Task Rate_limited_message_goes_out_on_a_later_attempt()
    {
        var host = new PluginHost(true);

        for (var index = 1; index <= 6; index++)
        {
            Assert.Null(await host.Plugin.DeliverAsync("e" + index, "hello", null, null, [], CancellationToken.None));
        }

        // Six messages and one refused attempt: the asked wait, not the shorter doubling, was honoured.
        Assert.Equal((6, 7), (host.Discord.Messages.Count, host.Discord.Requests));
    }

    /// <summary>A deleted webhook is a refusal: one call, no retry, and the event's lock is released.</summary>
    [Fact]
    public async Task Deleted_webhook_gives_its_code_after_one_call()
    {
        var host = new PluginHost(false);

        Assert.Equal("discord_10015", await host.Plugin.DeliverAsync("e1", "hello", null, null, [], CancellationToken.None));
        Assert.Equal(1, host.Discord.Requests);
        Assert.Equal("discord_10015", await host.Plugin.DeliverAsync("e1", "hello", null, null, [], CancellationToken.None));
    }

    /// <summary>An empty message is refused by Discord under its own code.</summary>
    [Fact]
    public async Task Empty_text_gives_discords_empty_message_code()
    {
        var host = new PluginHost(true);

        Assert.Equal("discord_50006", await host.Plugin.DeliverAsync("e1", "", null, null, [], CancellationToken.None));
    }

    /// <summary>Settings that cannot be used stop the delivery before any call.</summary>
    [Fact]
    public async Task Unusable_settings_give_not_configured()
    {
        var host = new PluginHost(true, ("username", "Clyde"));

        Assert.Equal(FailureReasons.NotConfigured,
            await host.Plugin.DeliverAsync("e1", "hello", null, null, [], CancellationToken.None));
        Assert.Equal(0, host.Discord.Requests);
    }

    /// <summary>The check passes for a live webhook and raises a refusal for a deleted one.</summary>
    [Fact]
    public async Task Check_passes_and_refuses_a_deleted_webhook()
    {
        await new PluginHost(true).Plugin.CheckAsync(CancellationToken.None);

        var failure = await Assert.ThrowsAsync<DiscordApiException>(
            () => new PluginHost(false).Plugin.CheckAsync(CancellationToken.None));
        Assert.Equal(DiscordFailureKind.Refused, failure.Kind);
    }
}
