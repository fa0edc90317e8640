/*
 * Factories that pair a display description with a way to create a new entity for a document. The
 * base class holds the description; the plain generic wrapper creates a bare T, and the logo
 * wrapper creates an image preset to the company logo property. The gallery wrappers ignore T and
 * build a preconfigured TableEntity through TableBuilder.BuildTable, which loads a component
 * template from a resource string and registers it in the document's ComponentTemplates. The
 * product variants bind to "Materials" and choose the row item type from the document's
 * RootDataTypeName through ItemFromType.
 */
using System;
using System.Linq;
using Garrora.Printing.Shared.Entities;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Properties;

namespace Garrora.Printing.Shared
{
    public abstract class EntityTypeDescriptionWrapperBase
    {
        public string EntityDescription { get; protected set; }
        /// <summary>
        /// The document is passed in so subclasses can register templates on it or read its root
        /// data type; the plain wrapper ignores it.
        /// </summary>
        public abstract Entity GetWrapperEntity(DocumentOutline parentDocument);
    }

    public class EntityTypeDescriptionWrapper<T> : EntityTypeDescriptionWrapperBase where T : Entity, new()
    {
        public EntityTypeDescriptionWrapper(string entityDescription) { EntityDescription = entityDescription; }
        /// <summary>
        /// The new() constraint is what permits constructing T directly here.
        /// </summary>
        public override Entity GetWrapperEntity(DocumentOutline parentDocument) { return new T(); }
    }

    public class CompanyLogoEntityTypeDescriptionWrapper<T> : EntityTypeDescriptionWrapperBase where T : ImageEntity, new()
    {
        public CompanyLogoEntityTypeDescriptionWrapper(string entityDescription) { EntityDescription = entityDescription; }
        public override Entity GetWrapperEntity(DocumentOutline parentDocument) 
        {
            ImageEntity t = new T();
            if(t != null)
            {
                // Presets the property name so the new image is bound to the company logo without
                // further setup.
                t.PropertyName = "#CompanyLogo";
                return t;
            }
            return null;
        }
    }

    /// <summary>
    /// T only constrains the type argument; the entity returned is the plain TableEntity built by
    /// BuildTable.
    /// </summary>
    public class ImageGalleryWrapper<T> : EntityTypeDescriptionWrapperBase where T : TableEntity, new()
    {
        public ImageGalleryWrapper(string title) { EntityDescription = title; }
        public override Entity GetWrapperEntity(DocumentOutline parentDocument) 
        {
            // Horizontal row flow over the "Documents" collection, typed as TDocument, using the
            // gallery component template.
            return TableBuilder.BuildTable(TableEntity.eRowFlowDirection.Horizontal, "Documents", "Garrora.Data.TDocument", Resources.gallery_component, parentDocument);
        }
    }

    public class ImageGalleryVerticalWrapper<T> : EntityTypeDescriptionWrapperBase where T : TableEntity, new()
    {
        public ImageGalleryVerticalWrapper(string title) { EntityDescription = title; }
        public override Entity GetWrapperEntity(DocumentOutline parentDocument) 
        {
            return TableBuilder.BuildTable(TableEntity.eRowFlowDirection.Vertical, "Documents", "Garrora.Data.TDocument", Resources.gallery_component, parentDocument);
        }
    }

    class TableBuilder
    {
        /// <summary>
        /// Builds a headerless, auto-flowing table bound to PropertyName; InitDefault runs before
        /// the row template is set.
        /// </summary>
        public static TableEntity BuildTable(TableEntity.eRowFlowDirection flow, string PropertyName, string PropType, string component, DocumentOutline document)
        {
            TableEntity t = new TableEntity();
            t.PropertyName = PropertyName;
            t.PropertyType = PropType;
            t.RowTemplateFlow = flow;
            t.ShowHeader = false;
            t.WrapComponent.AutoFlow = true;
            t.InitDefault();

            ComponentTemplate comp = ComponentTemplate.Load(component);
            // If the template fails to load, the table is returned without a RowTemplateName and
            // nothing is added to the document.
            if(comp != null)
            {
                t.RowTemplateName = comp.Name;
                document.ComponentTemplates.Add(comp);
            }
                 
            return t;
        }

        /// <summary>
        /// Maps a root data type name to its line-item type by substring match, checked in this
        /// order: quote, purchase order, invoice. Any other name falls back to TJobItem. For
        /// example, "Garrora.Data.TInvoice" gives "Garrora.Data.TInvoiceItem". parentType must
        /// not be null.
        /// </summary>
        public static string ItemFromType(string parentType)
        {
            string ret = "Garrora.Data.TJobItem";
            // Order decides ties: a name containing both "TQuote" and "TInvoice" maps to the quote
            // item type.
            if(parentType.Contains("TQuote"))
            {
                ret = "Garrora.Data.TQuoteItem";
            }
            else if(parentType.Contains("TPurchaseOrder"))
            {
                ret = "Garrora.Data.TPurchaseOrderItem";
            }
            else if(parentType.Contains("TInvoice"))
            {
                ret = "Garrora.Data.TInvoiceItem";
            }
            return ret;
        }
    }

    public class ImageGalleryWrapper_Product<T> : EntityTypeDescriptionWrapperBase where T : TableEntity, new()
    {
        public ImageGalleryWrapper_Product(string title) { EntityDescription = title; }
        public override Entity GetWrapperEntity(DocumentOutline parentDocument) 
        {
            // The item type follows the document's root type, so a purchase order document gives
            // TPurchaseOrderItem rows.
            return TableBuilder.BuildTable(TableEntity.eRowFlowDirection.Horizontal, "Materials", TableBuilder.ItemFromType(parentDocument.RootDataTypeName), Resources.gallery_component_product, parentDocument);
        }
    }
    public class ImageGalleryVerticalWrapper_Product<T> : EntityTypeDescriptionWrapperBase where T : TableEntity, new()
    {
        public ImageGalleryVerticalWrapper_Product(string title) { EntityDescription = title; }
        public override Entity GetWrapperEntity(DocumentOutline parentDocument) 
        {
            var itemType = TableBuilder.ItemFromType(parentDocument.RootDataTypeName);
            parentDocument.RootDataType.Name.Contains("TQuote");
            // Same as the horizontal product gallery except rows flow vertically.
            return TableBuilder.BuildTable(TableEntity.eRowFlowDirection.Vertical, "Materials",itemType, Resources.gallery_component_product, parentDocument);
        }
    }

    public class Transform
    {
        public Garrora.Printing.Core.Vector2f Translation { get; set; }
        public float Scale { get; set; }
    }

}
