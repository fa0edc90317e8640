/*
 * Gathers the signature-bearing items for one contact within an optional date range, combining
 * jobs and purchase orders into a single ISignatureUseItem list.
 */
using System;
using System.Collections.Generic;
using Garrora.Interfaces;
using Garrora.Data;

namespace Garrora.Containers
{
    public class SignatureUseageObject
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public Int32 ContactID { get; set; }
        /// <summary>
        /// This public field is created in the constructor and refilled by LoadData.
        /// </summary>
        public List<ISignatureUseItem> SignatureItems;

        public SignatureUseageObject(Int32 contactID)
        {
            this.ContactID = contactID;
            SignatureItems = new List<ISignatureUseItem>();
        }

        /// <summary>
        /// Each call replaces earlier results. The list is cleared and the range is stored before
        /// querying, then job items are added ahead of purchase order items.
        /// </summary>
        public void LoadData(DateTime? start, DateTime? end)
        {
            SignatureItems.Clear();

            this.StartDate = start;
            this.EndDate = end;

            SignatureItems.AddRange(TJob.GetListForSignatures(this.ContactID, this.StartDate, this.EndDate));
            SignatureItems.AddRange(TPurchaseOrder.GetListForSignatures(this.ContactID, this.StartDate, this.EndDate));
        }
    }
}
