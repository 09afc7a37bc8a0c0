// Stands in for the control plane's SDK (Hostpanel.Sdk), which no package registry serves.
namespace Hostpanel.Sdk.PluginRuntime;

/// <summary>The control plane's one-shot store: a key, once added, stands until it is removed.</summary>
public interface IDurableStore
{
    /// <summary>Adds the key with its value; false when the key already stands.</summary>
    Task<bool> TryAddAsync(string key, string value, CancellationToken ct);

    /// <summary>True when the key stands.</summary>
    Task<bool> ContainsAsync(string key, CancellationToken ct);

    /// <summary>Removes the key, so it can be added again.</summary>
    Task RemoveAsync(string key, CancellationToken ct);
}
