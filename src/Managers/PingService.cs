/*
 * Checks whether the host of a configured URL answers an ICMP ping within two seconds.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using NLog;
using ILogger = NLog.ILogger;

namespace Robotics.ConsumerProgramming.Managers;

public class PingService
{
    private readonly Uri _hostUri;
    private const int PingTimeoutMs = 2000;
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    public PingService(string hostUrl)
    {
        // Only the host part is pinged. An invalid URL makes the Uri constructor throw here, at
        // construction, rather than during a ping.
        _hostUri = new Uri(hostUrl);
    }

    public async Task<bool> PingHostAsync()
    {
        try
        {
            _logger.Debug("Pinging host: " + _hostUri.Host);
            using var ping = new Ping();
            using var cancellation = new CancellationTokenSource(PingTimeoutMs);
            // The same 2000 ms bounds both the ping timeout and the cancellation token. A timeout,
            // a non-success reply or any exception all return false.
            var reply = await ping.SendPingAsync(_hostUri.Host, TimeSpan.FromMilliseconds(PingTimeoutMs),
                cancellationToken: cancellation.Token);
            return reply.Status == IPStatus.Success;
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to ping host: " + _hostUri.Host);
            return false;
        }
    }
}
