/*
 * Declares the job item fields a search can filter on. Each field is a constant string built from
 * a description, a table name and a column name, joined by the Seperators markers, with an
 * input-control marker added for fields picked from a dropdown or a select button. Top-level
 * constants read the job item table itself, the nested TJob class reads the item's job and its
 * classifications, and ProductAllocation reads the item's product allocation.
 * TJobItemSearch.GetJoins matches the table parts, by substring or by field class, to decide which
 * joins a field needs, so the two files must stay in step.
 */
using Garrora.Data;
using Garrora.Search;
using Core;
using System;

namespace Garrora.Search
{
    public class TJobItemField : TSearchableFieldClass
    {
        /* Tables used by this class*/
        public const string jobItemTable = "JobItem";
        /// <summary>
        /// The prefix constants come from TSearchableFieldClass. A field's table part has to equal
        /// an alias that a join in TJobItemSearch creates, or its column refers to a table that is
        /// not in the query.
        /// </summary>
        public const string jobTable = JOB + "Job";
        public const string jobClassificationTable = JOB_CLASSIFICATION_SHORTNAME + "Classification";
        public const string jobClassificationLinkTable = JOBCLASSIFICATIONLINK + "ClassificationLink";

        /* TProductAllocation properties */
        public const string productAllocationTable = "_PRODUCTALLOCATION_" + "ProductAllocation";

        [GarroraCanFilter(false, true)]
        public const string ID = Description_ITEM_ID_CONTROL
            + Seperators.PRIMARYTABLE + jobItemTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.ID;

        [GarroraCanFilter]
        public const string Description = Description_DESCRIPTION_CONTROL
            + Seperators.PRIMARYTABLE + jobItemTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.Description + Seperators.PLAINTEXT;

        [GarroraCanFilter]
        public const string PartRef = Description_PART_REF_CONTROL
            + Seperators.PRIMARYTABLE + jobItemTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.PartRef;

        [GarroraCanFilter]
        public const string ItemStartDate = Description_ITEM_DATE_CONTROL
            + Seperators.PRIMARYTABLE + jobItemTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.ItemDate;

        [GarroraCanFilter]
        public const string ContactID = Description_ENGINEER_CONTROL
           + Seperators.PRIMARYTABLE + jobItemTable
           + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.ContactID
           + Seperators.INPUTCONTROL + TSearchableFieldClass.ENGINEER_DROPDOWN;

        [GarroraCanFilter]
        public const string ItemType = Description_ITEM_TYPE_CONTROL
          + Seperators.PRIMARYTABLE + jobItemTable
          + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.ItemType
          + Seperators.INPUTCONTROL + TSearchableFieldClass.ITEM_TYPE_DROPDOWN;

        [GarroraCanFilter]
        public const string StatusID = Description_EngineerSiteStatus
            + Seperators.PRIMARYTABLE + jobItemTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.StatusClassificationID
            + Seperators.INPUTCONTROL + TSearchableFieldClass.JOBSHEET_ITEM_STATUS_DROPDOWN;

        [GarroraCanFilter]
        public const string SupplierID = Description_EngineerSiteSupplier
            + Seperators.PRIMARYTABLE + jobItemTable
            + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJobItem.TableColumns.SupplierID
            + Seperators.INPUTCONTROL + TSearchableFieldClass.SUPPLIER_SELECT_BUTTON;

        // Nested classes are fields on TJob Item record
        public class TJob
        {
            /// <summary>
            /// Inside TJobItemField, the name TJob means this nested class and hides
            /// Garrora.Data.TJob from the using directive, which is why every column below is
            /// written with the full Garrora.Data.TJob path.
            /// </summary>
            [GarroraCanFilter]
            public const string CompanyID = Description_CustomerIDText
                + Seperators.PRIMARYTABLE + jobTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.CompanyID
                + Seperators.INPUTCONTROL + TSearchableFieldClass.CUSTOMER_SELECT_BUTTON;

            [GarroraCanFilter]
            public const string JobNo = Description_JOB_NUMBER
                + Seperators.PRIMARYTABLE + jobTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.JobNumber;

            [GarroraCanFilter]
            public const string Prefix = "Job Prefix|(string)"
                + Seperators.PRIMARYTABLE + jobTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.Prefix;

            [GarroraCanFilter]
            public const string OrderRef = Description_ORDER_REF
                + Seperators.PRIMARYTABLE + jobTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.OrderRef;

            [GarroraCanFilter]
            public const string Title = Description_TITLE
               + Seperators.PRIMARYTABLE + jobTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.Title;

            [GarroraCanFilter]
            public const string Complete = Description_COMPLETE
              + Seperators.PRIMARYTABLE + jobTable
              + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.Complete
              + Seperators.INPUTCONTROL + TSearchableFieldClass.BOOLEAN_YESNO_DROPDOWN;

            [GarroraCanFilter]
            public const string StatusID = "Job Status|(int)"
                + Seperators.PRIMARYTABLE + jobTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.StatusClassificationID
                + Seperators.INPUTCONTROL + TSearchableFieldClass.JOBSHEET_STATUS_DROPDOWN;

            [GarroraCanFilter]
            public const string StartDate = Description_JOB_START_DATE_TEMPLATE
                + Seperators.PRIMARYTABLE + jobTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.StartDate;

            [GarroraCanFilter]
            public const string EndDate = Description_JOB_END_DATE_TEMPLATE
                + Seperators.PRIMARYTABLE + jobTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.EndDate;

            [GarroraCanFilter]
            public const string CategoryID = "Job Category|(int)"
               + Seperators.PRIMARYTABLE + jobTable
               + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TJob.TableColumns.CategoryClassificationID
               + Seperators.INPUTCONTROL + TSearchableFieldClass.JOBSHEET_CATEGORY_DROPDOWN;

            [GarroraCanFilter(true)]
            public const string JobClassificationID = "JobSheet|(int)"
           + Seperators.PRIMARYTABLE + jobClassificationTable
           + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassification.TableColumns.ParentClassifications;

            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Number)]
            public const string JobClassificationLinkValueNumber = "JobSheet|(decimal)"
                + Seperators.PRIMARYTABLE + jobClassificationLinkTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueNumber;

            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Text)]
            public const string JobClassificationLinkValueText = "JobSheet|(string)"
                + Seperators.PRIMARYTABLE + jobClassificationLinkTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueText;

            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.DateTime)]
            public const string JobClassificationLinkValueDateTime = "JobSheet|(datetime)"
                + Seperators.PRIMARYTABLE + jobClassificationLinkTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueDateTime;

            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.YesNo)]
            public const string JobClassificationLinkValueYesNo = "JobSheet|(bool)"
                + Seperators.PRIMARYTABLE + jobClassificationLinkTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TClassificationLink.TableColumns.UserValueYesNo;
        }

        // Nested class are used on child record of items
        public class ProductAllocation
        {
            /// <summary>
            /// These fields are recognised by class: TJobItemSearch joins the product allocation
            /// table for any field of ProductAllocation, through the item's ProductAllocationID.
            /// </summary>
            [GarroraCanFilter]
            public const string ProductID = Description_PRODUCT_SELECT_BUTTON
                + Seperators.PRIMARYTABLE + productAllocationTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TProductAllocation.TableColumns.ProductID
                + Seperators.INPUTCONTROL + TSearchableFieldClass.PRODUCT_SELECT_BUTTON;

            [GarroraCanFilter]
            public const string ControlsStock = Description_CONTROLS_STOCK_YESNO
                + Seperators.PRIMARYTABLE + productAllocationTable
                + Seperators.PRIMARYTABLEFIELDNAME + Garrora.Data.TProductAllocation.TableColumns.ControlsStock
                + Seperators.INPUTCONTROL + TSearchableFieldClass.BOOLEAN_YESNO_DROPDOWN;
        }
   }
}
