/*
 * Exposes a read-only TPrintTemplate named TemplatePrintTemplate.
 */
using Garrora.Data;
namespace Garrora.Interfaces
{
    public interface IHasPrintTemplateFromTemplate
    {
        TPrintTemplate TemplatePrintTemplate { get; }
    }
}
