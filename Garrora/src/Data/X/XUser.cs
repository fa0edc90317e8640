/*
 * Represents a user row read from the database, with an optional Contact or Company attached
 * through left joins on ForeignID. LoadDataSpecific fills the scalar properties from a data
 * reader, matching each supplied field by name. BuildResultSpecific then reads the two related
 * objects by property name. DisplayName combines the results: ForeignTable selects which related
 * object, if any, supplies the name, and UserName is the fallback.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;

//Namespaces
using Garrora.Search;


namespace Garrora.Data.X
{
    public class XUser : XBase
    {
        protected override string GetDatabaseTableName
        {
            // The table name is looked up in the metadata registered for TUser, not for XUser, so
            // this class reads whatever table TUser is mapped to.
            get { return TConst.ObjectMetadata[typeof(TUser)].DatabaseTable; }
        }

        public override TSearch GetSearchObject()
        {
            return new TUserSearch();
        }

        [XField("UserName")]
        public string UserName { get; private set; }

        [XField("Description")]
        public string Description { get; private set; }

        [XField("DeviceType")]
        public string DeviceType { get; private set; }

        [XField("LastLoginDate")]
        public DateTime LastLoginDate { get; private set; }

        [XField("Password")]
        public string Password { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("GroupID")]
        public int GroupID { get; private set; }

        /// <summary>
        /// Contact and Company both join on the same ForeignID column, so ForeignTable is the only
        /// value here that says which of the two the row refers to.
        /// </summary>
        [XForeignKey("Contact", "ID", "ForeignID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact Contact { get; private set; }

        [XForeignKey("Company", "ID", "ForeignID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany Company { get; private set; }

        /// <summary>
        /// These dependencies list everything DisplayName reads: its own UserName and ForeignTable,
        /// plus Company.DisplayName and Contact.FullName.
        /// </summary>
        [XPropertyDependency("this", "UserName", "ForeignTable")]
        [XPropertyDependency("Company", "DisplayName")]
        [XPropertyDependency("Contact", "FullName")]
        public string DisplayName
        {
            get
            {
                // Example: with ForeignTable equal to TContact.DatabaseTableName and Contact
                // loaded, the contact's FullName is returned. If Contact is null, the company test
                // fails too, because ForeignTable does not match TCompany's table, so UserName is
                // returned.
                if (Contact != null && !String.IsNullOrEmpty(ForeignTable) && ForeignTable == TContact.DatabaseTableName)
                    return Contact.FullName;
                else if (Company != null && !String.IsNullOrEmpty(ForeignTable) && ForeignTable == TCompany.DatabaseTableName)
                    return Company.DisplayName;
                else
                    return UserName;
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The string arguments must match the property names Contact and Company declared
            // above, and the related objects are read under the same path as this user.
            this.ReadSingleton<XUser, XContact>(path, stuff, "Contact", true);
            this.ReadSingleton<XUser, XCompany>(path, stuff, "Company", true);
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only fields passed in nonXBaseFieldItems are assigned, each read from the reader by
            // its ordinal, so properties whose columns were not selected keep their current
            // values.
            foreach (FieldItem fieldItem in nonXBaseFieldItems)
            {
                switch (fieldItem.FieldName)
                {
                    case "UserName":
                        UserName = XBase.XAssignValue(UserName, dr[fieldItem.Ordinal]);
                        break;
                    case "Description":
                        Description = XBase.XAssignValue(Description, dr[fieldItem.Ordinal]);
                        break;
                    case "ForeignID":
                        ForeignID = XBase.XAssignValue(ForeignID, dr[fieldItem.Ordinal]);
                        break;
                    case "ForeignTable":
                        ForeignTable = XBase.XAssignValue(ForeignTable, dr[fieldItem.Ordinal]);
                        break;
                    case "Password":
                        Password = XBase.XAssignValue(Password, dr[fieldItem.Ordinal]);
                        break;
                    case "DeviceType":
                        DeviceType = XBase.XAssignValue(DeviceType, dr[fieldItem.Ordinal]);
                        break;
                    case "LastLoginDate":
                        LastLoginDate = XBase.XAssignValue(LastLoginDate, dr[fieldItem.Ordinal]);
                        break;
                    case "GroupID":
                        GroupID = XBase.XAssignValue(GroupID, dr[fieldItem.Ordinal]);
                        break;
                    // Field names not listed here are ignored rather than treated as errors.
                    default:
                        break;
                }
            }
        }
    }
}
