/*
 * Orders items by a decimal ItemOrder, settable directly or via SetItemOrder, with a read-only
 * combined group-and-item order.
 */
namespace Garrora.Interfaces
{
	public interface ISortableItem
    {
        decimal ItemOrder { get; set; }
        decimal GroupAndItemOrder { get; }

        void SetItemOrder(decimal value);
    }
}
