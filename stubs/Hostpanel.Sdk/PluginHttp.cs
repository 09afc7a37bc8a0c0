// Stands in for the control plane's SDK (Hostpanel.Sdk), which no package registry serves.
namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>
/// How a plugin's HTTP requests go out: each one under a time limit, with a check of the host it
/// ended on and a bound on how much of the answer is read.
/// </summary>
public sealed class PluginHttp
{
    /// <summary>Sends the request through the given client and returns once the answer's headers are read.</summary>
    /// <exception cref="PluginHttpException">Thrown when the timeout passes first or the connection fails.</exception>
    public async Task<HttpResponseMessage> SendAsync(HttpClient http, HttpRequestMessage request, TimeSpan timeout,
        CancellationToken ct)
    {
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
        limit.CancelAfter(timeout);
        try
        {
            return await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, limit.Token);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // The caller's own cancellation stays what it is; only the time limit becomes a failure.
            throw new PluginHttpException("The request did not complete in time.");
        }
        catch (HttpRequestException failure)
        {
            throw new PluginHttpException("The request could not be completed.", failure);
        }
    }

    /// <summary>Refuses an answer whose request, after any redirect, ended on another host than the address's.</summary>
    /// <exception cref="PluginHttpException">Thrown when the final host is another, or not known.</exception>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri address)
    {
        var final = response.RequestMessage?.RequestUri;
        if (final is null || !string.Equals(final.IdnHost, address.IdnHost, StringComparison.OrdinalIgnoreCase))
        {
            throw new PluginHttpException("The answer came from another host than the one asked.");
        }
    }

    /// <summary>Reads the answer's body, at most <paramref name="maxBytes" /> bytes of it.</summary>
    /// <exception cref="PluginHttpException">Thrown when the body is longer, the timeout passes or the connection fails.</exception>
    public async Task<byte[]> ReadBoundedAsync(HttpResponseMessage response, int maxBytes, TimeSpan timeout,
        CancellationToken ct)
    {
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
        limit.CancelAfter(timeout);
        try
        {
            await using var body = await response.Content.ReadAsStreamAsync(limit.Token);
            using var kept = new MemoryStream();
            var chunk = new byte[8192];
            int read;
            while ((read = await body.ReadAsync(chunk, limit.Token)) > 0)
            {
                if (kept.Length + read > maxBytes)
                {
                    throw new PluginHttpException($"The answer is longer than {maxBytes} bytes.");
                }

                kept.Write(chunk, 0, read);
            }

            return kept.ToArray();
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException("The answer was not read in time.");
        }
        catch (Exception failure) when (failure is HttpRequestException or IOException)
        {
            throw new PluginHttpException("The answer could not be read.", failure);
        }
    }
}
