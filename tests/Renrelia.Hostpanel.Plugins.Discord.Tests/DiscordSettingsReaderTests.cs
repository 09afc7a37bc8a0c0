using Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Configuration;

namespace Renrelia.Hostpanel.Plugins.Discord.Tests;

/// <summary>How the saved settings are read, and refused.</summary>
public sealed class DiscordSettingsReaderTests
{
    /// <summary>Valid settings are read, trimmed, and blank ones read as absent.</summary>
    [Fact]
    public void Valid_settings_are_read_and_blank_ones_are_null()
    {
        var reader = new DiscordSettingsReader(PluginHost.Settings(("webhook_url", " " + PluginHost.Address),
            ("username", " Billing "), ("message_template", "   ")));

        var options = reader.ReadClient();

        Assert.Equal((PluginHost.WebhookId, "Billing"), (options.Webhook.Id, options.Username));
        Assert.Null(reader.ReadNotifications().Template);
        Assert.Null(new DiscordSettingsReader(PluginHost.Settings(("webhook_url", PluginHost.Address),
            ("username", " "))).ReadClient().Username);
    }

    /// <summary>A missing or foreign address and a refused name raise an error that does not echo the value.</summary>
    [Theory]
    [InlineData(null, null)]
    [InlineData("https://hooks.example/api/webhooks/123456789012345678/abcdefghijklmnopqrstuvwxyz", null)]
    [InlineData(PluginHost.Address, "Clyde helper")]
    public void Unusable_settings_are_refused_without_echo(string? address, string? username)
    {
        var reader = new DiscordSettingsReader(PluginHost.Settings(("webhook_url", address), ("username", username)));

        var failure = Assert.Throws<InvalidOperationException>(reader.ReadClient);

        Assert.All(new[] { address, username }.OfType<string>(), value => Assert.DoesNotContain(value, failure.Message));
    }
}
