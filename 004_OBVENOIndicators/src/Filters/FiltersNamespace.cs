namespace OBVENO.Indicators.Filters
{
	/// <summary>
	/// Indicator files name this namespace in a using line and use nothing in it yet (the filters
	/// are FilterBase and Filter&lt;T&gt; in OBVENO.Indicators); a namespace exists in an assembly
	/// only through a type, hence this one.
	/// </summary>
	internal static class FiltersNamespace
	{
	}
}
