// Stand-ins for the string helpers of the original build, whose strings were hidden and whose
// classes are missing. Not the real helpers: each returns a stable placeholder made from its
// argument and decodes nothing. The code uses the hidden strings as format strings (messages, and
// keys such as string.Format(w.hx(n), extId)), so the placeholder keeps one format slot: keys
// made for two different ids stay different.
namespace OBVENO.DataFeedsCore
{
	internal static class w
	{
		public static string hx(int id) => "s" + id + " {0}";
	}

	internal static class StringLookup
	{
		public static string gl(int id) => "s" + id;
	}

	internal static class StringHelper
	{
		public static string Get(string key, uint id) => "s" + key + "_" + id;
	}
}
