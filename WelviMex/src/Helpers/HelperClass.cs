using Garrora.Data;
using WelviMex.Models;
using WelviMex.Views;
using System.Windows.Controls;

namespace WelviMex.Helpers
{
    /// <summary>
    /// Provides extra bulk methods for helping process/handle entities
    /// </summary>
    public class HelperClass
    {
        /// <summary>
        /// The company is cancelled whatever its state. Only already-cached children are visited,
        /// so nothing is loaded just to be cancelled.
        /// </summary>
        public static void CancelCompany(TCompany company)
        {
            company.Cancel();
            // Cancel all addresses if cached
            if (company.Addresses_CACHED)
            {
                foreach (TAddress address in company.Addresses)
                {
                    CancelAddress(address);
                }
            }
        }

        /// <summary>
        /// Cancels the address only if it is a draft, then draft children in the cached
        /// collections. Collections that include deleted items are walked so deleted drafts are
        /// rolled back too.
        /// </summary>
        public static void CancelAddress(TAddress address)
        {
            // Cancel the address if it is in draft mode
            if (address.IsDraft)
            {
                address.Cancel();
            }

            // Cancel address links
            if (address.ContactLinks_IncludingDeleted_CACHED)
            {
                foreach (TContactLink contactLink in address.ContactLinks_IncludingDeleted)
                {
                    if (contactLink.IsDraft)
                        contactLink.Cancel();
                }
            }

            // Cancel contacts
            if (address.Contacts_IncludingDeleted_CACHED)
            {
                // Pass through the logic to cancel each contact and it's children
                foreach (TContact contact in address.Contacts_IncludingDeleted)
                {
                    // CancelContact cancels every contact here, drafts or not. It also cancels the
                    // contact's cached draft address, which can be this same address.
                    CancelContact(contact);
                }
            }

            // Cancel the equipment children
            if (address.EquipmentIncludingDeleted_CACHED)
            {
                // Loop through each equipement item and cancel it
                foreach (TEquipment currentEquipment in address.EquipmentIncludingDeleted)
                {
                    // Equipment is cancelled when it is a draft or marked deleted in memory, so
                    // pending deletions are undone as well.
                    if (currentEquipment.IsDraft || currentEquipment.InMemoryDeleted)
                    {
                        currentEquipment.Cancel();
                    }
                }
            }

            // Cancel the documents children
            if (address.Documents_CACHED)
            {
                // Cancel each children document item
                foreach (TDocument currentDoc in address.DocumentsIncludingDeleted)
                {
                    if (currentDoc.IsDraft)
                    {
                        currentDoc.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// The contact is cancelled whatever its draft state. Its children are only cancelled if
        /// they are drafts.
        /// </summary>
        public static void CancelContact(TContact contact)
        {
            // Cancel the contact
            contact.Cancel();

            // Cancel the address if it is in draft mode
            if (contact.Address_CACHED)
                if (contact.Address.IsDraft)
                    contact.Address.Cancel();

            // Cancel the documents children
            if (contact.Documents_CACHED)
            {
                // Cancel each children document item
                foreach (TDocument currentDoc in contact.DocumentsIncludingDeleted)
                {
                    if (currentDoc.IsDraft)
                    {
                        currentDoc.Cancel();
                    }
                }
            }

            // Cancel the staff absentess children
            if (contact.StaffAbsenteeism_CACHED)
            {
                // loop through each contact staff absentee item that is cached and cancel it 
                foreach (TStaffAbsent currentStaffAbsent in contact.StaffAbsenteeism)
                {
                    if (currentStaffAbsent.IsDraft)
                    {
                        currentStaffAbsent.Cancel();
                    }
                }
            }

            // Cancel the staff vacation children
            if (contact.StaffVacations_CACHED)
            {
                // loop through each contact staff vacation item that is cached and cancel it 
                foreach (TStaffVacation currentVac in contact.StaffVacations)
                {
                    if (currentVac.IsDraft)
                    {
                        currentVac.Cancel();
                    }
                }
            }
        }
    }
}
