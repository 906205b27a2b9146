/*
 * An empty class whose instances serve only as lock objects.
 */
namespace Utils.Common.Collections.Synchronized
{
	public class SyncRoot
	{
	}
}
