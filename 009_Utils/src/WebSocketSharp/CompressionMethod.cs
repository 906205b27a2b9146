namespace WebSocketSharp
{
    /// <summary>
    /// Indicates the method of compression for WebSocket frame data.
    /// </summary>
    public enum CompressionMethod : byte
    {
        /// <summary>
        /// Equivalent to no compression.
        /// </summary>
        None,
        /// <summary>
        /// Indicates the DEFLATE algorithm as specified in
        /// <see href="https://tools.ietf.org/html/rfc1951">RFC 1951</see>.
        /// </summary>
        Deflate
    }
}
