/*
 * Is the minimal start and stop contract for a session server.
 */
namespace OBVENO.DataFeedsCore.SessionServer
{
	public interface ISessionServer
	{
		void Start();

		void Stop();
	}
}
