/*
 * Serializable flat copy of a TUpdatePermission record, used to carry its fields out and back. The
 * constructor that takes a permission reads every field from it, including the audit dates and
 * user details. UpdateTBaseObject writes only the editable settings back onto a permission and
 * leaves the ID and audit fields untouched.
 */
using System;
using Garrora.Attributes;
using Garrora.Containers;
using Garrora.Data;
using Garrora.Interfaces;
using Garrora.Utilities;
using Core;

namespace Garrora.WSDLs___notes.SimpleProxies
{
    [Serializable]
    public class TUpdatePermission_Proxy : ITBaseSimpleProxy<TUpdatePermission>
    {
        public int? ID { get; set; }
        public int CustomerId_InGarrora4_DB { get; set; }
        public bool AllowAlpha { get; set; }
        public bool AllowBeta { get; set; }
        public string MaxVersionNumber { get; set; }
        public eMajorFlavour PackageFlavour { get; set; }
        public eCPUType CpuType { get; set; }
        public string CompanyName { get; set; }
        public string LastSeenVersionNumber { get; set; }

        /// <summary>
        /// Audit fields are filled from the permission, but UpdateTBaseObject never copies them
        /// back.
        /// </summary>
        public DateTime DateAdded { get; set; }
        public DateTime DateModified { get; set; }
        public int AddedUserID { get; set; }
        public int ModifiedUserID { get; set; }
        
        /// <summary>
        /// Display names for the audit users; AddedUser falls back to a placeholder text holding
        /// AddedUserID.
        /// </summary>
        public string AddedUser { get; set; }
        public string ModifiedUser { get; set; }
        public bool Enabled { get; set; }

     
        /// <summary>
        /// Leaves every property at its default value.
        /// </summary>
        public TUpdatePermission_Proxy()
        {
        }

        public TUpdatePermission_Proxy(TUpdatePermission permission) 
        {
            // A null permission leaves all properties at their defaults rather than throwing.
            if (permission != null)
            {
                ID = permission.ID;

                CustomerId_InGarrora4_DB = permission.CustomerId_InGarrora4_DB;
                AllowAlpha = permission.AllowAlpha;
                AllowBeta = permission.AllowBeta;
                MaxVersionNumber = permission.MaxVersionNumber;
                PackageFlavour = permission.PackageFlavour;
                CpuType = permission.CpuType;
                CompanyName = permission.CompanyName;
                LastSeenVersionNumber = permission.LastSeenVersionNumber;

                DateAdded = permission.DateAdded;
                DateModified = permission.DateModified;
                AddedUserID = permission.AddedUserID;
                ModifiedUserID = permission.ModifiedUserID;
                ModifiedUser = permission.ModifiedUserText;
                // If the added user or its name is null, a placeholder with the user id is stored;
                // AddedUserID is set a few lines above, so the id is already filled in.
                AddedUser = permission.AddedUser?.UserName ?? "<not found, userid = " + AddedUserID + ">";
                this.Enabled = permission.Enabled;
            }
        }

        #region ITBaseSimpleProxy Implementation

        public TUpdatePermission UpdateTBaseObject(TUpdatePermission permission)
        {
            // On null, nothing is written and null is returned; otherwise the given object is
            // changed in place and returned.
            if (permission != null)
            {
                permission.CustomerId_InGarrora4_DB = CustomerId_InGarrora4_DB;
                permission.AllowAlpha = AllowAlpha;
                permission.AllowBeta = AllowBeta;
                permission.MaxVersionNumber = MaxVersionNumber;
                permission.PackageFlavour = PackageFlavour;
                permission.CpuType = CpuType;
                permission.CompanyName = CompanyName;
                permission.LastSeenVersionNumber = LastSeenVersionNumber;
                permission.Enabled = Enabled;
            }
            return permission;
        }

        #endregion ITBaseSimpleProxy Implementation
    }
}
