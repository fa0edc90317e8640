using System;
using System.Collections.Generic;
using Garrora;
using Garrora.Data;
using WelviMex.Views.StaffArea;

namespace WelviMex.Controls_and_Objects.Services
{
    /// <summary>
    /// Keeps the engineers who sync to a field device (tablet) within the field licences held.
    /// </summary>
    public class LicenceService
    {
        /// <summary>
        /// True when the engineers set to sync fit the field licences. When there are more, the
        /// licence manager lets the user take engineers off the sync, and the count is checked
        /// again.
        /// </summary>
        public bool ValidateRemoteLicences()
        {
            int available = FieldLicences();
            List<TContact> syncContacts = GetSyncContacts();
            if (syncContacts.Count <= available)
                return true;

            RemoteLicenceManager manager = new RemoteLicenceManager(syncContacts, available);
            manager.ShowDialog();

            return GetSyncContacts().Count <= available;
        }

        /// <summary>
        /// The field licences of the tablet product code; none without one or when it doesn't decode.
        /// </summary>
        private int FieldLicences()
        {
            if (!TLicence.HasELLATRATablet)
                return 0;
            try
            {
                return new Core.Licensing.Activation(TContext.Current.ActivationInfo.CompanyName, TLicence.NorvaRoELLATRATabletProductKey).Licences;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// The employed engineers whose users hold the field user privilege.
        /// </summary>
        private List<TContact> GetSyncContacts()
        {
            List<TContact> contacts = new List<TContact>();
            TPrivilege privilege = TPrivilege.GetList().Find(o => o.Enum == TConst.ePriv.CertCanUseTablet);
            if (privilege == null)
                return contacts;

            foreach (TUser user in privilege.EffectiveUsers)
            {
                TContact contact = user.Link as TContact;
                if (contact != null && !contact.NoLongerEmployed && !contacts.Exists(c => c.ID == contact.ID))
                    contacts.Add(contact);
            }
            return contacts;
        }
    }
}
