/*
 * Server lifecycle states. None is 0, and LoggedIn is the last state listed.
 */
namespace OBVENO.DataFeedsCore.SessionServer 
{
	public enum ServerStates
	{
		None,
		Stopped,
		Started,
		Stopping,
		Starting,
		LoggedIn
	}
}
