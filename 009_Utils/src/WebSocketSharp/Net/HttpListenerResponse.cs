/*
 * Finds the cookies already held by the response that share a given cookie's name, domain and
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WebSocketSharp.Net
{
    /// <summary>
    /// Represents a response to a request being handled by an <see cref="HttpListener" /> object.
    /// </summary>
    public sealed partial class HttpListenerResponse : IDisposable
    {
        #region Private Methods

        private IEnumerable<Cookie> findCookie(Cookie cookie)
        {
            // In an iterator body these reads run only on enumeration, so a null cookie fails
            // there and not at the call.
            var name = cookie.Name;
            var domain = cookie.Domain;
            var path = cookie.Path;

            // With no cookie collection yet, the sequence is empty.
            if (_cookies != null)
            {
                foreach (Cookie c in _cookies)
                {
                    // Name and domain ignore case but path does not: "SID" matches "sid", while
                    // "/App" does not match "/app".
                    if (c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)
                        && c.Domain.Equals(domain, StringComparison.OrdinalIgnoreCase)
                        && c.Path.Equals(path, StringComparison.Ordinal))
                    {
                        yield return c;
                    }
                }
            }
        }

        #endregion
    }
}
