namespace OBVENO.Indicators.Properties
{
	using System.Globalization;
	using System.Resources;

	/// <summary>
	/// Strongly typed access to the texts in Resources.resx.
	/// </summary>
	public class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		public static ResourceManager ResourceManager =>
			resourceMan ??= new ResourceManager("OBVENO.Indicators.Properties.Resources", typeof(Resources).Assembly);

		public static CultureInfo Culture
		{
			get => resourceCulture;
			set => resourceCulture = value;
		}

		/// <summary>Looks up "Drawing".</summary>
		public static string Drawing => ResourceManager.GetString("Drawing", resourceCulture);

		/// <summary>Looks up "Lines".</summary>
		public static string Lines => ResourceManager.GetString("Lines", resourceCulture);

		/// <summary>Looks up "Common".</summary>
		public static string Common => ResourceManager.GetString("Common", resourceCulture);

		/// <summary>Looks up "Panel".</summary>
		public static string Panel => ResourceManager.GetString("Panel", resourceCulture);

		/// <summary>Looks up "Source".</summary>
		public static string SourceDataSeries => ResourceManager.GetString("SourceDataSeries", resourceCulture);

		/// <summary>Looks up "Show description".</summary>
		public static string ShowDescription => ResourceManager.GetString("ShowDescription", resourceCulture);

		/// <summary>Looks up "Enabled".</summary>
		public static string Enabled => ResourceManager.GetString("Enabled", resourceCulture);

		/// <summary>Looks up "Filter".</summary>
		public static string Filter => ResourceManager.GetString("Filter", resourceCulture);

		/// <summary>Looks up "Scale it".</summary>
		public static string ScaleIt => ResourceManager.GetString("ScaleIt", resourceCulture);

		/// <summary>Looks up "Current day".</summary>
		public static string CurrentDay => ResourceManager.GetString("CurrentDay", resourceCulture);

		/// <summary>Looks up "Previous day".</summary>
		public static string PreviousDay => ResourceManager.GetString("PreviousDay", resourceCulture);

		/// <summary>Looks up "Current week".</summary>
		public static string CurrentWeek => ResourceManager.GetString("CurrentWeek", resourceCulture);

		/// <summary>Looks up "Previous week".</summary>
		public static string PreviousWeek => ResourceManager.GetString("PreviousWeek", resourceCulture);

		/// <summary>Looks up "Current month".</summary>
		public static string CurrentMonth => ResourceManager.GetString("CurrentMonth", resourceCulture);

		/// <summary>Looks up "Previous month".</summary>
		public static string PreviousMonth => ResourceManager.GetString("PreviousMonth", resourceCulture);

		/// <summary>Looks up "Contract".</summary>
		public static string Contract => ResourceManager.GetString("Contract", resourceCulture);

		/// <summary>Looks up "Error".</summary>
		public static string Error => ResourceManager.GetString("Error", resourceCulture);

		/// <summary>Looks up "Error calculating values".</summary>
		public static string ErrorCalculatingValuesException => ResourceManager.GetString("ErrorCalculatingValuesException", resourceCulture);

		/// <summary>Looks up "The indicator's source must be a candle series".</summary>
		public static string IndicatorSourceMustImplementCandlePartSeriesException => ResourceManager.GetString("IndicatorSourceMustImplementCandlePartSeriesException", resourceCulture);

		/// <summary>Looks up "Incorrect bar number in series {0}: {1}".</summary>
		public static string IncorrectBarNumberException => ResourceManager.GetString("IncorrectBarNumberException", resourceCulture);
	}
}
