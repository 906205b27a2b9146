/*
 * Reads one header from the wrapped context and yields its comma-separated entries, trimmed,
 * skipping blank ones; a missing or empty header yields nothing.
 */
using System.Collections.Generic;
using WebSocketSharp.Net.WebSockets;

internal sealed partial class ProtocolWebSocketContext : WebSocketContext
{
    #region Private Methods

    private IEnumerable<string> getProtocols()
    {
        var value = _context.GetHeaders()[StringTable.Get(-1190836095)];

        if (value == null || value.Length == 0)
        {
            yield break;
        }

        // Example: "a, ,b" yields "a" then "b".
        foreach (var element in value.Split(','))
        {
            var protocol = element.Trim();

            if (protocol.Length == 0)
            {
                continue;
            }

            yield return protocol;
        }
    }

    #endregion
}
