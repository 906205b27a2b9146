/*
 * Lets any entity report its kind as an EntityType value.
 */
namespace OBVENO.DataFeedsCore
{
	public interface IEntity
	{
		EntityType EntityType { get; }
	}
}
