/*
 * Presents a knowledge-base ticket row for reports and search, adding display text taken from
 * linked records. LoadDataSpecific copies the scalar columns. BuildResultSpecific attaches the
 * product, owner user and product component objects through ReadSingleton, each named after the
 * property carrying its XForeignKey attribute. The three classification objects are tied to their
 * ID fields by XPrecachedObjectProperty instead. The string properties then derive text from
 * whichever linked objects are set, and give an empty string when one is missing.
 */
using Garrora.Search;
using System.Collections;
using Garrora.ReportClasses;
using System.Data.Common;
using System.Collections.Generic;

namespace Garrora.Data.X
{
    public class XTicketKB : XBase
    {
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TTicketKB)].DatabaseTable;  }
        }
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XTicketKB>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }
        /// <summary>
        /// Builds a new TTicketKBSearch on every call, so no two callers share one instance.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TTicketKBSearch(); ;
        }

        /// <summary>
        /// Reads DisplayName from the linked owner. The dependency attribute names that path, and
        /// the text stays empty until OwnerUser has been set.
        /// </summary>
        [GarroraReportOptions(true, false, "Owner")]
        [XPropertyDependency("OwnerUser", nameof(XUser.DisplayName))]
        [XGroupable]
        public string OwnerUserText => OwnerUser != null ? OwnerUser.DisplayName : "";

        /// <summary>
        /// The key is held in the OwnerUserID column. BuildResultSpecific fills this by passing
        /// nameof(OwnerUser), so renaming the property keeps that call in step.
        /// </summary>
        [XForeignKey("User", nameof(XUser.ID), "OwnerUserID")]
        public XUser OwnerUser { get; private set; }

        [GarroraReportOptions(true, true, "KB Number")]
        [XField("KBNumber")]
        public int KBNumber { get; private set; }

        /// <summary>
        /// Follows the same pattern as OwnerUserText, but reads the linked product's Description.
        /// </summary>
        [GarroraReportOptions(true, true, "Product")]
        [XPropertyDependency("Product", nameof(XTicketProduct.Description))]
        public string ProductName => Product != null ? Product.Description : string.Empty;
        [XForeignKey("TicketProduct", nameof(XTicketProduct.ID), "ProductID")]
        public XTicketProduct Product { get; private set; }

        [GarroraReportOptions(true, true, "Description")]
        [XField("Description")]
        public string Description { get; private set; }

        /// <summary>
        /// These IDs feed the precached classification properties below. A missing or non-int value
        /// leaves 0.
        /// </summary>
        [XField("StatusClassificationID")]
        public int StatusClassificationID { get; private set; }
        [XField("CategoryClassificationID")]
        public int CategoryClassificationID { get; private set; }
        [XField("TypeClassificationID")]
        public int TypeClassificationID { get; private set; }

        /// <summary>
        /// Each classification is matched to its ID field by this attribute, not by a ReadSingleton
        /// call. That is why BuildResultSpecific reads only three objects.
        /// </summary>
        [XPrecachedObjectProperty(nameof(StatusClassificationID))]
        public XClassification StatusClassification { get; private set; }

        [XPrecachedObjectProperty(nameof(CategoryClassificationID))]
        public XClassification CategoryClassification { get; private set; }

        [XPrecachedObjectProperty(nameof(TypeClassificationID))]
        public XClassification TypeClassification { get; private set; }

        /// <summary>
        /// The dependency names an ID and an object on this same instance. The text is empty until
        /// StatusClassification is set, and Category and Type below work the same way.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Status")]
        [XPropertyDependency("this", nameof(StatusClassificationID), nameof(StatusClassification))]
        public string StatusDescription => StatusClassification != null ? StatusClassification.Description : "";
        [XGroupable]
        [GarroraReportOptions(true, false, "Category")]
        [XPropertyDependency("this", nameof(CategoryClassificationID), nameof(CategoryClassification))]
        public string CategoryDescription => CategoryClassification != null ? CategoryClassification.Description : "";
        
        [XGroupable]
        [GarroraReportOptions(true, false, "Type")]
        [XPropertyDependency("this", nameof(TypeClassificationID), nameof(TypeClassification))]
        public string TypeDescription => TypeClassification != null ? TypeClassification.Description : "";
        /// <summary>
        /// This dependency is declared with nameof(ProductComponent) rather than a literal. It
        /// gives the component's Description, or an empty string when no component is linked.
        /// </summary>
        [XPropertyDependency(nameof(ProductComponent), nameof(XTicketProductComponent.Description))]
        [GarroraReportOptions(true, false, "Component")]
        public string ComponentDescription => ProductComponent != null ? ProductComponent.Description : string.Empty;
        [XForeignKey("TicketProductComponent", nameof(XTicketProductComponent.ID), "ProductComponentID")]
        public XTicketProductComponent ProductComponent { get; private set; }

        /// <summary>
        /// Each string must equal the name of a property carrying XForeignKey, and nameof keeps
        /// them tied. Adding another linked object needs both the attribute and a call here.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XTicketKB, XTicketProduct>(path, stuff, nameof(Product), true);
            this.ReadSingleton<XTicketKB, XUser>(path, stuff, nameof(OwnerUser), true);
            this.ReadSingleton<XTicketKB, XTicketProductComponent>(path, stuff, nameof(ProductComponent), true);
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var field in nonXBaseFieldItems)
            {

                switch (field.FieldName)
                {
                    case "KBNumber":
                        // A value that is not a boxed int after XAssignValue becomes 0 through as
                        // int? and ??. For example, a null column gives KBNumber 0.
                        KBNumber = XAssignValue(KBNumber, dr[field.Ordinal]) as int? ?? 0;
                        break;

                    case "Description":
                        Description = XAssignValue(Description, dr[field.Ordinal]);
                        break;
                    case "StatusClassificationID":
                        StatusClassificationID = XAssignValue(StatusClassificationID, dr[field.Ordinal]) as int? ?? 0;
                        break;
                    case "CategoryClassificationID":
                        CategoryClassificationID = XAssignValue(CategoryClassificationID, dr[field.Ordinal]) as int? ?? 0;
                        break;
                    case "TypeClassificationID":
                        TypeClassificationID = XAssignValue(TypeClassificationID, dr[field.Ordinal]) as int? ?? 0;
                        break;
                    // OwnerUserID, ProductID and ProductComponentID have no case and no property
                    // of their own. They appear only as key columns in the XForeignKey attributes
                    // above.
                    default:
                        break;
                }
            }
        }
    }
}
