/*
 * Serializable choice between Full, Bid and Ask, each labeled by a localized resource key.
 */
namespace OBVENO.Indicators
{
    using Utils.Common.Localization;

    [System.Serializable]
	public enum SelectionType
	{
		[LocalizedDisplayName(typeof(Properties.Resources), "Full")]
		Full,

		[LocalizedDisplayName(typeof(Properties.Resources), "Bid")]
		Bid,
		
		[LocalizedDisplayName(typeof(Properties.Resources), "Ask")]
		Ask,
	}	
}
