namespace OBVENO.Indicators.Attributes
{
	/// <summary>
	/// Indicator files name this namespace in a using line and use nothing in it yet (the
	/// attribute they use is ParameterAttribute in OBVENO.Indicators); a namespace exists in an
	/// assembly only through a type, hence this one.
	/// </summary>
	internal static class AttributesNamespace
	{
	}
}
