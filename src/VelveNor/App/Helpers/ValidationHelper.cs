/*
 * Validates user input for ports and hosts, returning a message ready to show on failure.
 */
using System.Net;
using System.Net.Sockets;

namespace VelveNor.App.Helpers;

public static class ValidationHelper
{
    public static bool TryParsePort(string text, out int port, out string error)
    {
        error = string.Empty;
        // On failure, port still holds whatever int.TryParse produced: 70000 for "70000", or 0
        // when the text does not parse.
        if (int.TryParse(text, out port) && port is >= 1 and <= 65535) return true;
        error = "Port must be a number from 1 to 65535.";
        return false;
    }

    public static bool TryResolveHost(string host, out IPAddress[] addresses, out string error)
    {
        addresses = [];
        error = string.Empty;
        if (string.IsNullOrWhiteSpace(host))
        {
            error = "Please enter a host.";
            return false;
        }

        try
        {
            // An IP literal is used directly without a DNS lookup; any other name is resolved, and
            // a resolver failure becomes an error message.
            addresses = IPAddress.TryParse(host.Trim(), out var ip) ? [ip] : Dns.GetHostAddresses(host.Trim());
        }
        catch (SocketException ex)
        {
            error = $"Cannot resolve host '{host}': {ex.Message}";
            return false;
        }

        if (addresses.Length > 0) return true;
        error = $"Cannot resolve host '{host}'.";
        return false;
    }
}
