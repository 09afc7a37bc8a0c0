// Stands in for the control plane's one-shot store, held in memory for the example and the tests.
using System.Collections.Concurrent;
using Hostpanel.Sdk.PluginRuntime;

namespace StandIns;

/// <summary>The control plane's one-shot store, kept in memory for as long as the process runs.</summary>
public sealed class MemoryDurableStore : IDurableStore
{
    /// <summary>Every key that stands, with its value.</summary>
    private readonly ConcurrentDictionary<string, string> _values = new();

    /// <inheritdoc />
    public Task<bool> TryAddAsync(string key, string value, CancellationToken ct)
        => Task.FromResult(_values.TryAdd(key, value));

    /// <inheritdoc />
    public Task<bool> ContainsAsync(string key, CancellationToken ct) => Task.FromResult(_values.ContainsKey(key));

    /// <inheritdoc />
    public Task RemoveAsync(string key, CancellationToken ct)
    {
        _values.TryRemove(key, out _);
        return Task.CompletedTask;
    }
}
