namespace OBVENO.Indicators
{
	/// <summary>
	/// Property categories that the property list sorts in blocks of their own, after the other
	/// categories.
	/// </summary>
	public static class IndicatorsCategories
	{
		public const string RealTimeIndicators = nameof(RealTimeIndicators);

		public const string Footprint = nameof(Footprint);

		public const string Profile = nameof(Profile);
	}

	/// <summary>
	/// Names the category of profile indicators, the first of the sorted blocks.
	/// </summary>
	public static class ProfileIndicators
	{
	}
}
