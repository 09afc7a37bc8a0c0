// The control plane's part and no more: it creates DiscordPlugin over the Discord stand-in and an
// in-memory store, checks the webhook, then delivers one event for each line of standard input.
using Hostpanel.Sdk.Plugins.Http;
using Microsoft.Extensions.Configuration;
using Renrelia.Hostpanel.Plugins.Discord;
using Renrelia.Hostpanel.Plugins.Discord.Domain;
using Renrelia.Hostpanel.Plugins.Discord.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Discord.Infrastructure.Configuration;
using StandIns;

var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
// The stand-in serves the webhook named for it, or else the configured one.
var served = DiscordWebhook.TryParse(
    configuration["standin:webhook_url"] ?? new DiscordSettingsReader(configuration).ReadWebhookText(), out var webhook)
    ? new Dictionary<string, string> { [webhook!.Id] = webhook.Token }
    : [];
var discord = new DiscordStandIn(served, TimeProvider.System);
using var http = new HttpClient(discord);
var plugin = new DiscordPlugin(configuration, http, new PluginHttp(), new MemoryDurableStore(), TimeProvider.System);

try
{
    await plugin.CheckAsync(CancellationToken.None);
    Console.WriteLine("check: ok");
}
catch (Exception failure) when (failure is InvalidOperationException or DiscordApiException)
{
    Console.WriteLine(failure.Message);
}

var secrets = (configuration["secrets"] ?? string.Empty).Split(',',
    StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
while (Console.ReadLine() is { } line)
{
    if (line.Length == 0)
    {
        continue;
    }

    // Event id, text, then the optional number and link; an empty field counts as absent.
    var fields = line.Split('\t');
    string? Field(int index) => index < fields.Length && fields[index].Length > 0 ? fields[index] : null;
    var reason = await plugin.DeliverAsync(fields[0], Field(1) ?? string.Empty, Field(2), Field(3), secrets,
        CancellationToken.None);
    Console.WriteLine($"{fields[0]}: {reason ?? "sent"}");
}

foreach (var message in discord.Messages)
{
    Console.WriteLine($"{message.Id} {message.Username ?? "-"} {message.Content}");
}
