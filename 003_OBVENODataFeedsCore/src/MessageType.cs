/*
 * Grades a message as a warning, an error or information; Warning is 0.
 */
namespace OBVENO.DataFeedsCore
{
	public enum MessageType
	{
		Warning,
		Error,
		Information
	}
}
