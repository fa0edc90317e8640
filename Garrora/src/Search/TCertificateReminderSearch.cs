/*
 * Configures the search for certificate reminders, using the CertificateReminder data type for the
 * primary table and for list items. GetJoins recurses through criteria groups. For a single
 * criterion it adds a Company or Note join according to which nested field class its field belongs
 * to, and it appends ON clauses only when AddJoinItem returns true.
 */
namespace Garrora.Search
{
    using Garrora.Data;
    using System;
    using System.Collections.Generic;


    public class TCertificateReminderSearch : TSearch
    {
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                // Need to run through the search criteria items with any in this field group.
                foreach (TSearchItem groupItem in ((TSearchCriteriaGroup)item).Items)
                {
                    this.GetJoins(groupItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                bool didJoin1 = false;


                if (IsFieldInClass(typeof(TCertificateReminderField.Company), searchCriteriaItem.Field))
                {
                    // Company is joined under the _COMPANY_ prefix on the reminder's CompanyID,
                    // giving the alias named in the Company field group.
                    didJoin1 = AddJoinItem(joinTables, "_COMPANY_", "Company", true);
                    if (didJoin1)
                    {
                        string reminderTable = TCertificateReminderField.reminderTable;
                        AddOnClauses(joinOnClauses, new string[] { "[_COMPANY_Company].[ID]=[" + reminderTable + "].[CompanyID]" });
                        return;
                    }
                }
                else if (IsFieldInClass(typeof(TCertificateReminderField.Notes), searchCriteriaItem.Field))
                {
                    // Notes are linked generically: a note row matches when its ForeignID is the
                    // reminder ID and its ForeignTable holds '[CertificateReminder]' with
                    // brackets, and both conditions are passed together.
                    didJoin1 = AddJoinItem(joinTables, "_NOTE_", "Note", true);
                    if (didJoin1)
                    {
                        string reminderTable = TCertificateReminderField.reminderTable;
                        AddOnClauses(joinOnClauses, new string[] { "[_NOTE_Note].[ForeignID]=[" + reminderTable + "].[ID]",
                            "[_NOTE_Note].[ForeignTable]='[" + reminderTable + "]'" } );
                    }
                }
            }
        }

        protected override string GetPrimaryTableName()
        {
            return TCertificateReminder.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TCertificateReminder);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            // Names CertificateData as the table whose archived rows are included.
            return new List<string> { TCertificateField.certificateTable };
        }
    }
    
}
