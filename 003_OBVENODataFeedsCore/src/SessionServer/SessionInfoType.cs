/*
 * Kinds of session information, numbered 0 to 2 in declaration order.
 */
namespace OBVENO.DataFeedsCore.SessionServer
{
	public enum SessionInfoType
	{
		Adm,
		Fix,
		Sbe
	}
}
