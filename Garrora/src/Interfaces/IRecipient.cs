/*
 * A recipient with a settable ID and a read-only display name.
 */
namespace Garrora.Interfaces
{
    public interface IRecipient
    {
        int ID { get; set; }
        string RecipientDisplayName { get; }
    }
}
