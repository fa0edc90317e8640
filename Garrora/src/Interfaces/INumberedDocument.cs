/*
 * Gives a document's number and the name of the property that holds it.
 */
namespace Garrora.Interfaces
{
    public interface INumberedDocument
    {
        int GetDocumentNumber();
        string GetDocumentNumberPropertyName();
    }
}
