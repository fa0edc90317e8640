/*
 * Marks contact items and addresses as private staff data rather than anonymising them, using the
 * shared item loop in GDPRProcessBase.Run. GetIDs tags each contact item ID "ContactItem" and each
 * address ID "Address", and GetItemObject uses the tag to choose which type to load. Anonymiseitem
 * sets the private flag on each object, marks it changed and saves it. WriteAuditLog is empty, so
 * this process writes no audit entry.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.GDPR
{
    public class GDPRMakeContactItemsPrivateProcess : GDPRProcessBase
    {

        private List<int> _ContactItemIDs;
        private List<int> _AddressIDs;
        private int _ContactItemsMadePrivateCount;
        private int _AddressesMadePrivateCount;
        public GDPRMakeContactItemsPrivateProcess(List<int> contactItemIDs, List<int> addressIDs)
        {
            // Both lists are copied, so later changes by the caller do not reach the run; either
            // list being null throws.
            this._ContactItemIDs = new List<int>(contactItemIDs);
            this._AddressIDs = new List<int>(addressIDs);
        }
        override public int ItemCount
        {
            get
            {
                // Matches the number of tuples GetIDs returns, e.g. 3 contact items plus 2
                // addresses gives 5.
                return this._ContactItemIDs.Count + this._AddressIDs.Count;
            }
        }

        protected override TBase GetItemObject(Tuple<string, int> ID)
        {
            // Any tag other than "ContactItem" is loaded as an address.
            if (ID.Item1 == "ContactItem")
            {
                return new TContactItem(ID.Item2, TBase.eReadOptions.Any_USE_WITH_CARE);
            }
            else
            {
                return new TAddress(ID.Item2, TBase.eReadOptions.Any_USE_WITH_CARE);
            }
        }


        protected override void Anonymiseitem(TBase obj)
        {
            // These are set on every object before the type check; a null object throws here, and
            // Run logs that as an exception.
            obj.UseLockingForThisObject = false;
            obj.CanUpdateArchivedOrDeleted = true;
            obj.DisablePropertyChangeChecks = true;
            obj.DisablePropertyChangeNotifications = true;
            if (obj is TContactItem)
            {
                (obj as Garrora.Data.TContactItem).PrivateStaffData = true;
                // With change checks and notifications switched off above, the object is flagged
                // as changed explicitly before Update saves it.
                obj.SetSomethingChanged();
                obj.Update();
                _ContactItemsMadePrivateCount++;
            }
            else if (obj is TAddress)
            {
                (obj as Garrora.Data.TAddress).PrivateStaffAddress = true;
                obj.SetSomethingChanged();
                obj.Update();
                _AddressesMadePrivateCount++;
            }
        }

        protected override List<Tuple<string, int>> GetIDs()
        {
            var items = new List<Tuple<string, int>>();
            // Contact items are queued ahead of addresses, so progress positions cover all contact
            // items first.
            items.AddRange(_ContactItemIDs.ConvertAll<Tuple<string, int>>(o =>
            new Tuple<string, int>("ContactItem", o)));
            items.AddRange(_AddressIDs.ConvertAll<Tuple<string, int>>(o =>
            new Tuple<string, int>("Address", o)));
            return items;
        }

        public override void WriteAuditLog()
        {
        }
    }
}
