/*
 * Yields the subprotocols requested in the handshake from one request header: the value is split
 * on commas, each entry trimmed and blank entries skipped; a header that is absent or empty gives
 * nothing.
 */
using System;
using System.Security.Principal;
using System.Collections;
using System.Collections.Generic;

namespace WebSocketSharp.Net.WebSockets
{
    /// <summary>
    /// Provides the access to the information in a WebSocket handshake request.
    /// </summary>
    public partial class HttpListenerWebSocketContext : WebSocketContext
    {
        #region Private Methods

        /// <summary>
        /// As an iterator, the header is read only when enumeration starts.
        /// </summary>
        private IEnumerable<string> getProtocols()
        {
            var value = _context.Request.Headers[StringTable.Get(-1190836095)];

            if (value == null || value.Length == 0)
            {
                yield break;
            }

            // A plain Split ignores quotes, unlike Ext.SplitHeaderValue; "chat, , superchat"
            // yields "chat" then "superchat".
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
}
