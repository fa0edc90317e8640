/*
 * Adds an IItem of a given eItemType, with or without defaults, and returns a bool.
 */
namespace Garrora.Interfaces
{
    public interface IHasItems
    { 
        bool AddItemWithoutDefaults(IItem item,eItemType itemType);

        bool AddItem(IItem item, eItemType itemType);
    }
}
