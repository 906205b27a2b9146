/*
 * Classifies news as text, admin or risk; Text is the default 0.
 */
namespace OBVENO.DataFeedsCore 
{
	public enum NewsType
	{
		Text,
		Admin,
		Risk
	}
}
