// Stands in for the control plane's SDK (Hostpanel.Sdk), which no package registry serves.
namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>A plugin's request that could not be completed, or whose answer was not one to read.</summary>
public sealed class PluginHttpException(string message, Exception? inner = null) : Exception(message, inner);
