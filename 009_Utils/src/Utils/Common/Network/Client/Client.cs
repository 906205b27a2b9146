/*
 * Fixes both message type parameters to one type and passes a single serializer for both.
 */
using Utils.Common.Network.Serialization;
using Utils.Common.Queue;

namespace Utils.Common.Network.Client
{
	public abstract class Client<TMessage> : Client<TMessage, TMessage>
	{
		protected Client(IQueue queue, INetworkSerializer<TMessage> serializer)
			: base(queue, serializer, serializer)
		{
		}
	}
}
