using Hostpanel.Sdk.Plugins.Http;
using Microsoft.Extensions.Configuration;
using StandIns;

namespace Renrelia.Hostpanel.Plugins.Discord.Tests;

/// <summary>Joins <see cref="DiscordPlugin" /> as the example host does: over the Discord stand-in and the in-memory store.</summary>
internal sealed class PluginHost
{
    /// <summary>The saved webhook's identifier.</summary>
    public const string WebhookId = "123456789012345678";

    /// <summary>The saved webhook's secret part.</summary>
    public const string Token = "Tok3n_secret-part-0123456789";

    /// <summary>The saved webhook address.</summary>
    public const string Address = "https://discord.com/api/webhooks/" + WebhookId + "/" + Token;

    /// <summary>Creates the plugin with the saved address and the other settings given, by key and value.</summary>
    public PluginHost(bool webhookExists, params (string Key, string? Value)[] settings)
    {
        Discord = new DiscordStandIn(
            webhookExists ? new Dictionary<string, string> { [WebhookId] = Token } : [], TimeProvider.System);
        Plugin = new DiscordPlugin(Settings([("webhook_url", Address), .. settings]), new HttpClient(Discord),
            new PluginHttp(), Store, TimeProvider.System);
    }

    /// <summary>The control plane's store the plugin claims its keys in.</summary>
    public MemoryDurableStore Store { get; } = new();

    /// <summary>Discord, as the plugin reaches it.</summary>
    public DiscordStandIn Discord { get; }

    /// <summary>The plugin under test.</summary>
    public DiscordPlugin Plugin { get; }

    /// <summary>An admin's saved settings, by key; a later value for a key replaces an earlier one.</summary>
    public static IConfiguration Settings(params (string Key, string? Value)[] settings)
    {
        var values = new Dictionary<string, string?>();
        foreach (var (key, value) in settings)
        {
            values["integration:discord:" + key] = value;
        }

        return new ConfigurationBuilder().AddInMemoryCollection(values).Build();
    }
}
