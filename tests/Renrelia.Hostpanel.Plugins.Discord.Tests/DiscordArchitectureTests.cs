using Renrelia.Hostpanel.Plugins.Discord.Domain;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Discord.Tests;

/// <summary>Pins the redaction <see cref="DiscordWebhook" /> promises: its token is never rendered.</summary>
public sealed class DiscordArchitectureTests
{
    /// <summary>The token is in no failure message, no settings error and not in the webhook's text form.</summary>
    [Fact]
    public async Task Token_is_in_no_failure_settings_error_or_text_form()
    {
        var failure = await Assert.ThrowsAsync<DiscordApiException>(
            () => new PluginHost(false).Plugin.CheckAsync(CancellationToken.None));
        var foreign = new PluginHost(true, ("webhook_url", PluginHost.Address.Replace("discord.com", "discord.example")));
        var settings = await Assert.ThrowsAsync<InvalidOperationException>(
            () => foreign.Plugin.CheckAsync(CancellationToken.None));
        Assert.True(DiscordWebhook.TryParse(PluginHost.Address, out var webhook));

        Assert.All([failure.Message, settings.Message, webhook!.ToString()],
            text => Assert.DoesNotContain(PluginHost.Token, text));
    }
}
