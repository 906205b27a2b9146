// Stand-ins for the string helpers of the original build, whose strings were hidden and whose
// classes are missing. Not the real helpers: each returns a stable placeholder made from its
// argument and decodes nothing.
namespace OBVENO.DataFeedsCore
{
	internal static class w
	{
		public static string hx(int id) => "s" + id;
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
