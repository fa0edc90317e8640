using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
using Garrora.Interfaces;
using System.Windows.Forms;
using System.Data.Common;
using Garrora.Utilities;

namespace Garrora.Data
{
    public partial class TProject : TBase, IHasRates, IHasNotes, IIsLinkable, IHasTimeItems, IHasMaterialItems, IHasMiscItems, IHasCurrency,
                                                        IHasDocuments, IHasEngineerPlanning, IHasUserObjectInterestLinks, IHasCompany, IHasUserLocationAddress, IObjectLinkDescription,
                                                        IHasHistory, IIsGenericSearchable, IHasActionLists, IBase, IHasJobSheets, IHasInvoices, IHasSalesOrders, IHasPurchaseOrders,
                                                        IHasGroupedItems, IPrintable, ISiteHistoryItem, IHasClassifications, SLA.IObjectWithSLA, SLA.IObjectWithSLAInstance,
                                                        ICalculateReminders, IHasQuotes, IHasCalls, IHasCostRates, ISupportsPropertyChangeNotificationsV2,ISupportsOldPCN
    {

        #region Classes

        public partial class CostViolatorContainer
        {

            #region Properties

            /// <summary>
            /// Reference of the parent record for the item: job number, PO number, invoice ref or
            /// credit ref. Stays empty when the item or its parent record is null, or when the item
            /// is of any other type.
            /// </summary>
            public string Job_PO_PI_No
            {
                get
                {
                    string result = "";
                    if (ProjectItem != null)
                    {
                        if (ProjectItem is TJobItem && ((TJobItem)this.ProjectItem).Job != null)
                            result = ((TJobItem)this.ProjectItem).Job.FullJobNumber;
                        else if (ProjectItem is TPurchaseOrderItem && ((TPurchaseOrderItem)this.ProjectItem).PurchaseOrder != null)
                            result = ((TPurchaseOrderItem)this.ProjectItem).PurchaseOrder.FullPONumber;
                        else if (ProjectItem is TPurchaseInvoiceItem && ((TPurchaseInvoiceItem)this.ProjectItem).PurchaseInvoice != null)
                            result = ((TPurchaseInvoiceItem)this.ProjectItem).PurchaseInvoice.InvoiceRef;
                        else if (ProjectItem is TPurchaseCreditItem && ((TPurchaseCreditItem)this.ProjectItem).PurchaseCredit != null)
                            result = ((TPurchaseCreditItem)this.ProjectItem).PurchaseCredit.CreditRef;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Short label for the kind of project item. Gives "?" when there is no item or its
            /// type is not one of the four checked here.
            /// </summary>
            public string ItemType
            {
                get
                {
                    string result = "?";
                    if (ProjectItem != null)
                    {
                        if (ProjectItem is TJobItem)
                            result = "Job Item";
                        else if (ProjectItem is TPurchaseOrderItem)
                            result = "PO Item";
                        else if (ProjectItem is TPurchaseInvoiceItem)
                            result = "PI Item";
                        else if (ProjectItem is TPurchaseCreditItem)
                            result = "PC Item";
                    }
                    return result;
                }
            }

            #endregion Properties

            #region Constructors

            /// <summary>
            /// Only for use within collection classes where the project is determined.
            /// </summary>
            public CostViolatorContainer(TProject project)
            {
                // LinkedItems starts as an empty list, not null, so callers can add sub items
                // without checking first.
                this.LinkedItems = new List<CostViolatorContainer_SubItem>();
                this.Project = project;
            }

            #endregion Constructors
        }

        /// <summary>
        /// Holds the tax codes for material, time and misc lines, passed together when an invoice
        /// is created from a project. Any of the three may be null; nothing here checks them.
        /// </summary>
        public class TProjectInvoiceCreationTaxWrapper
        {
            public TTaxCode MatCode { get; set; }
            public TTaxCode TimeCode { get; set; }
            public TTaxCode MiscCode { get; set; }

            public TProjectInvoiceCreationTaxWrapper(TTaxCode matCode, TTaxCode timeCode, TTaxCode miscCode)
            {
                MatCode = matCode;
                TimeCode = timeCode;
                MiscCode = miscCode;
            }
        }

        #endregion

        #region Enums, Enums, Enums, Enums

        /// <summary>
        /// Contains options for how grouping of items should take place when creating an invoice from a project.
        /// </summary>
        public enum eCreateInvoiceGrouping
        {
            /// <summary>
            /// First member, so it is the value of a default or unset grouping.
            /// </summary>
            unknown,
            /// <summary>
            /// All projItems from each job are added to a seperate invoice
            /// </summary>
            seperately,
            /// <summary>
            /// All projItems from each job are added to the same invoice
            /// </summary>
            singleItem,
            /// <summary>
            /// Three invoice items are created, one containing all time, one containing all misc and one containing all material projItems.
            /// </summary>
            TimeMaterialsMisc,
            /// <summary>
            /// Only the material projItems are transferred to the invoice
            /// </summary>
            materialsOnly,
            /// <summary>
            /// No project items are transferred to the invoice
            /// </summary>
            noItems
        }

        /// <summary>
        /// Beyond plain yes and no, the third value marks an Access database as its own case.
        /// </summary>
        enum eHasAdditionalProjects
        {
            No,
            Yes,
            IsAccessDB
        }

        /// <summary>
        /// Tells which pass over linked item costs is being run.
        /// </summary>
        public enum eLinkedItemCostPass
        {
            One,
            Two,
        }

        #endregion

    }

}
