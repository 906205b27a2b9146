using System;
using System.Collections.Generic;
using System.Text;

namespace WebSocketSharp
{
    /// <summary>
    /// Provides a set of static methods for websocket-sharp.
    /// </summary>
    public static class Ext
    {
        #region Internal Methods

        /// <summary>
        /// Trims each of the specified values.
        /// </summary>
        /// <param name="values">
        /// An enumerable of <see cref="string" /> to trim.
        /// </param>
        /// <returns>
        /// The trimmed values.
        /// </returns>
        internal static IEnumerable<string> TrimEach(this IEnumerable<string> values)
        {
            // Lazy: each value is trimmed only when reached, and a null element throws at that
            // point.
            foreach (var value in values)
            {
                yield return value.Trim();
            }
        }

        /// <summary>
        /// Splits the specified value by the specified separators,
        /// leaving the separators inside quotes untouched.
        /// </summary>
        /// <param name="value">
        /// A <see cref="string" /> to split.
        /// </param>
        /// <param name="separators">
        /// An array of <see cref="char" /> used to split the value.
        /// </param>
        /// <returns>
        /// The parts of <paramref name="value" />.
        /// </returns>
        internal static IEnumerable<string> SplitHeaderValue(this string value, params char[] separators)
        {
            // Example: a,"b,c" split on ',' gives a and "b,c", with the quotes kept.
            var len = value.Length;
            var buff = new StringBuilder(32);
            var end = len - 1;

            var escaped = false;
            var quoted = false;

            for (var i = 0; i <= end; i++)
            {
                var c = value[i];

                // Every char, quotes and backslashes included, stays in the part; only unquoted
                // separators are dropped.
                buff.Append(c);

                if (c == '"')
                {
                    if (escaped)
                    {
                        escaped = false;
                    }
                    else
                    {
                        // An unescaped quote toggles quoted mode, keeping separators inside
                        // quotes.
                        quoted = !quoted;
                    }

                    continue;
                }

                if (c == '\\')
                {
                    // A trailing backslash ends the loop and is already in the buffer.
                    if (i == end)
                    {
                        break;
                    }

                    // Only a backslash before a quote escapes it; other backslashes stay plain.
                    if (value[i + 1] == '"')
                    {
                        escaped = true;
                    }

                    continue;
                }

                if (Array.IndexOf(separators, c) > -1)
                {
                    if (quoted)
                    {
                        continue;
                    }

                    // Drops the separator appended above.
                    buff.Length -= 1;

                    yield return buff.ToString();

                    buff.Length = 0;

                    continue;
                }
            }

            // The last part is always yielded, so an empty value gives one empty string and a
            // trailing separator gives an empty last part.
            yield return buff.ToString();
        }

        #endregion
    }
}
