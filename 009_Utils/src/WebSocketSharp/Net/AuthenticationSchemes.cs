namespace WebSocketSharp.Net
{
  /// <summary>
  /// Indicates the scheme for authentication on the WebSocket handshake.
  /// </summary>
  public enum AuthenticationSchemes
  {
    /// <summary>
    /// Equivalent to numeric value 0. Indicates no authentication is allowed.
    /// </summary>
    None = 0,
    /// <summary>
    /// Equivalent to numeric value 1. Indicates digest authentication as
    /// specified in <see href="https://tools.ietf.org/html/rfc2069">RFC 2069</see>.
    /// </summary>
    Digest = 1,
    /// <summary>
    /// Equivalent to numeric value 8. Indicates basic authentication as
    /// specified in <see href="https://tools.ietf.org/html/rfc2617">RFC 2617</see>.
    /// </summary>
    Basic = 8,
    /// <summary>
    /// Equivalent to numeric value 32768. Indicates anonymous authentication.
    /// </summary>
    Anonymous = 32768
  }
}
