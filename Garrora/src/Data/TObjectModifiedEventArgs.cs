/*
 * Describes a change to an object: the changed item, an optional second item and a reason from the
 * nested enum.
 */
using System;

namespace Garrora.Data
{
    public class TObjectModifiedEventArgs : EventArgs
    {
        /// <summary>
        /// The single-item form, which leaves OtherItem null.
        /// </summary>
        public TObjectModifiedEventArgs(object item, eReason reason)
        {
            Item = item;
            OtherItem = null;
            Reason = reason;
        }
        /// <summary>
        /// The two-item form, which also records a related object as OtherItem alongside the
        /// changed one.
        /// </summary>
        public TObjectModifiedEventArgs(object changedItem, object otherItem, eReason reason)
        {
            Item = changedItem;
            OtherItem = otherItem;
            Reason = reason;
        }

        public enum eReason
        {
            Added,
            Deleted,
            Modified,
            UnModified,
            Saved,
            SubItemAdded,
            SubItemRemoved,
            SubItemModified
        }

        public eReason Reason { get; set; }
        public object Item { get; set; }
        public object OtherItem { get; set; }
    }
}
