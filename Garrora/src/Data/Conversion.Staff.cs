using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data
{
    public partial class Conversion
    {
        #region Staff

        /// <summary>
        /// Copies v3 staff into v4 contacts of the owner company, each with its contact link,
        /// telephone, mobile and email items, department, notes, charge and cost rates and, when
        /// the staff member has a user name, a v4 user in the matching staff group. Both the
        /// contact and the user are recorded against oldtable 'staff', which is what the later
        /// sections look up. RunForStaff and Run both call this, so staff already converted are
        /// skipped rather than added twice.
        /// </summary>
        public void ImportStaff()
        {
            string v3TableName = "staff";
            string logMessage = "Staff";
            string fromText = "from " + v3TableName;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            TOwnerCompany ownerCompany = new TOwnerCompany();
            TAddress ownerAddress = ownerCompany.MainAddress;
            int ownerAddressGrouping = ownerAddress != null ? ownerAddress.Grouping : 0;

            ImportStaffGroups();

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            int currentCount = 0;
            int totalCount = Sql.ExecuteGetFirstValue("select count(*) " + fromText).Value;
            if (_callback != null)
            {
                _callback(currentCount, totalCount, logMessage);
            }
            DbConnection dbConn = null;
            DbDataReader dr = Sql.ExecuteSQLGetDR(ref dbConn, "select * " + fromText);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                int deptParentID = GetV4ClassificationParentID("Staff Department");
                int rateClassificationID = TClassification.GetRootLevelDescriptionID("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
                NormalChargeRateID = GetV4RateLabelID("Normal Rate", rateClassificationID);
                OvertimeRate1ID = GetV4RateLabelID("Overtime Rate 1", rateClassificationID);
                OvertimeRate2ID = GetV4RateLabelID("Overtime Rate 2", rateClassificationID);
                List<TRate> rateCache = TRate.GetList();
                // The three v3 work rates and their cost rates, each linked under its own label.
                string[] rateColumns = { "NormalRate", "OverTimeRate", "OverTimeRate2" };
                string[] costColumns = { "NormalCost", "OverTimeCost", "OverTimeCost2" };
                int[] rateLabelIDs = { NormalChargeRateID, OvertimeRate1ID, OvertimeRate2ID };

                while (dr.Read())
                {
                    int v3ID = GetValueI(dr, "ID");
                    if ((++currentCount % ModCounter == 0) && (_callback != null))
                    {
                        _callback(currentCount, totalCount, logMessage + ": " + v3ID.ToString());
                    }
                    if (GetV4ContactIDFromV3StaffID(v3ID) > 0)
                    {
                        continue;
                    }

                    string firstName = (GetValue(dr, "FirstName") ?? "").Trim();
                    string surname = (GetValue(dr, "Surname") ?? "").Trim();
                    bool noLongerEmployed = GetValueB(dr, "NoLongerEmployed");

                    Builder b = new Builder(dr, "Contact");
                    b.AddValue("FirstName", firstName);
                    b.AddValue("Surname", surname);
                    b.AddColumn("Position", "Position");
                    b.AddColumn("Engineer", "Engineer");
                    b.AddValue("NoLongerEmployed", noLongerEmployed);
                    b.AddColumn("StartDate", "StartDate");
                    b.AddColumn("EndDate", "EndDate");
                    int v4DeptID = GetV4ClassificationFromClassifications(GetValueI(dr, "Dept"), deptParentID, "StaffDepts");
                    if (v4DeptID > 0)
                    {
                        b.AddValue("DepartmentID", v4DeptID);
                    }
                    int v4ContactID = b.RunConversion(v3TableName, v3ID);
                    if (v4ContactID <= 0)
                    {
                        continue;
                    }

                    // Staff are the contacts linked to the owner company's address.
                    b = new Builder(dr, "ContactLink");
                    b.AddValue("AddressGrouping", ownerAddressGrouping);
                    b.AddValue("ContactID", v4ContactID);
                    b.RunConversion(v3TableName, v3ID);

                    string telNo = GetValue(dr, "TelNo");
                    string mobileNo = GetValue(dr, "MobileNo");
                    string email = GetValue(dr, "Email");
                    if (!string.IsNullOrEmpty(telNo))
                        AddContactItem(dr, v4ContactID, TContact.DatabaseTableName, eContactMethod.Telephone, telNo, v3ID, v3TableName);
                    if (!string.IsNullOrEmpty(mobileNo))
                        AddContactItem(dr, v4ContactID, TContact.DatabaseTableName, eContactMethod.Mobile, mobileNo, v3ID, v3TableName);
                    if (!string.IsNullOrEmpty(email))
                        AddContactItem(dr, v4ContactID, TContact.DatabaseTableName, eContactMethod.Email, email, v3ID, v3TableName);

                    AddNotes(v4ContactID, TContact.DatabaseTableName, GetValue(dr, "Notes"), v3TableName, v3ID);

                    // Only positive charge rates are converted; a cost rate goes with its charge
                    // rate on the same link.
                    for (int i = 0; i < rateColumns.Length; i++)
                    {
                        decimal rate = GetValueDec(dr, rateColumns[i]);
                        decimal cost = GetValueDec(dr, costColumns[i]);
                        if (rate > 0)
                        {
                            int rateID = AddStaffRate(dr, rate, TRate.eRateType.WorkRate, v3ID, v4ContactID, "Work Rate " + (i + 1) + " (v3 " + rate.ToString("N2") + ")", rateCache, false);
                            int costRateID = 0;
                            if (cost > 0)
                            {
                                costRateID = AddStaffRate(dr, cost, TRate.eRateType.WorkRate, v3ID, v4ContactID, "Cost Rate " + (i + 1) + " (v3 " + cost.ToString("N2") + ")", rateCache, true);
                            }
                            AddStaffRateLink(dr, rateID, costRateID, v3ID, v4ContactID, rateLabelIDs[i]);
                        }
                    }

                    // The v3 password is not carried over: the user sets a new one at first login.
                    string userName = GetValue(dr, "UserName");
                    if (!string.IsNullOrEmpty(userName))
                    {
                        Builder u = new Builder(dr, "User");
                        u.AddValue("UserName", userName);
                        u.AddValue("Description", (firstName + " " + surname).Trim());
                        u.AddValue("GroupID", GetV4GroupIDFromV3StaffGroupID(GetValueI(dr, "GroupID")));
                        u.AddValue("ForeignID", v4ContactID);
                        u.AddValue("ForeignTable", TContact.DatabaseTableName);
                        u.AddValue("IsDisabled", noLongerEmployed);
                        u.AddValue("ChangePasswordAtNextLogin", true);
                        u.RunConversion(v3TableName, v3ID);
                    }
                }
            }
            finally
            {
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// Copies the v3 staff groups into v4 groups tagged with v3 table 'staffgroups', which
        /// GetV4GroupIDFromV3StaffGroupID reads to give each imported user its group. Groups
        /// already converted are skipped.
        /// </summary>
        private void ImportStaffGroups()
        {
            string v3TableName = "staffgroups";
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            DbConnection dbConn = null;
            DbDataReader dr = Sql.ExecuteSQLGetDR(ref dbConn, "select * from " + v3TableName);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (dr.Read())
                {
                    int v3ID = GetValueI(dr, "ID");
                    if (GetV4GroupIDFromV3StaffGroupID(v3ID) > 0)
                    {
                        continue;
                    }
                    Builder b = new Builder(dr, "Group");
                    b.AddColumn("Name", "Name");
                    b.AddValue("IsAssignable", true);
                    b.RunConversion(v3TableName, v3ID);
                }
            }
            finally
            {
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// Copies v3 staff absences, one row a day, into v4 StaffAbsent as whole-day absences.
        /// Staff must be imported first; an absence whose staff member was not converted is
        /// skipped.
        /// </summary>
        public void ImportStaffAbsenteeism()
        {
            ImportStaffRows("StaffAbsent", "Staff Absenteeism", delegate (DbDataReader dr, Builder b)
            {
                b.AddColumn("AbsentDate", "AbsentDate");
                b.AddValue("AbsentDuration", TStaffAbsent.eAbsentDuration.AllDay.ToString());
                b.AddValue("AbsentType", (GetValueB(dr, "Authorised") ? TStaffAbsent.eAbsentType.Authorised : TStaffAbsent.eAbsentType.Unauthorised).ToString());
            });
        }

        /// <summary>
        /// Copies v3 staff vacations, one row a day, into v4 StaffVacation as whole-day
        /// vacations. Staff must be imported first.
        /// </summary>
        public void ImportStaffVacations()
        {
            ImportStaffRows("StaffVacation", "Staff Vacations", delegate (DbDataReader dr, Builder b)
            {
                b.AddColumn("VacationDate", "VacationDate");
                b.AddValue("VacationDuration", TStaffVacation.eVacationDuration.AllDay.ToString());
            });
        }

        /// <summary>
        /// Copies v3 staff records into v4 StaffRecord, typed by the 'Staff Record'
        /// classification made from StaffRecordTypes, with the record's text as its note.
        /// </summary>
        public void ImportStaffRecords()
        {
            int typeParentID = 0;
            ImportStaffRows("StaffRecord", "Staff Records", delegate (DbDataReader dr, Builder b)
            {
                if (typeParentID == 0)
                {
                    typeParentID = GetV4ClassificationParentID("Staff Record");
                }
                b.AddColumn("RecordDate", "RecordDate");
                b.AddValue("RecordType", TStaffRecord.eStaffRecordType.General.ToString());
                b.AddValue("RecordTypeClassificationID", GetV4ClassificationFromClassifications(GetValueI(dr, "RecordType"), typeParentID, "StaffRecordTypes"));
            }, TStaffRecord.DatabaseTableName);
        }

        /// <summary>
        /// Copies v3 staff salary rows into v4 StaffSalary. A row with a monthly rate is a
        /// monthly salary, any other an hourly one.
        /// </summary>
        public void ImportStaffSalaries()
        {
            ImportStaffRows("StaffSalary", "Staff Salary", delegate (DbDataReader dr, Builder b)
            {
                b.AddColumn("RecordDate", "RecordDate");
                TStaffSalary.eStaffSalaryType salaryType = GetValueDec(dr, "MonthlyRate") > 0 ? TStaffSalary.eStaffSalaryType.Monthly : TStaffSalary.eStaffSalaryType.Hourly;
                b.AddValue("RecordType", salaryType.ToString());
                b.AddColumn("HourlyRate1", "HourlyRate1");
                b.AddColumn("HourlyRate2", "HourlyRate2");
                b.AddColumn("HourlyRate3", "HourlyRate3");
                b.AddColumn("MonthlyRate", "MonthlyRate");
                b.AddColumn("CommissionStart", "CommissionStart");
                b.AddColumn("MonthlyTarget", "MonthlyTarget");
            }, TStaffSalary.DatabaseTableName);
        }

        private delegate void StaffRowDelegate(DbDataReader dr, Builder b);

        private void ImportStaffRows(string tableName, string logMessage, StaffRowDelegate addColumns)
        {
            ImportStaffRows(tableName, logMessage, addColumns, null);
        }

        /// <summary>
        /// Shared loop of the staff sections: the v3 table and the v4 table have the same name,
        /// each row names its staff member in StaffID, and notesTable (when given) takes the
        /// row's Notes column as a note on the new record.
        /// </summary>
        private void ImportStaffRows(string tableName, string logMessage, StaffRowDelegate addColumns, string notesTable)
        {
            string fromText = "from " + tableName;
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            int currentCount = 0;
            int totalCount = Sql.ExecuteGetFirstValue("select count(*) " + fromText).Value;
            if (_callback != null)
            {
                _callback(currentCount, totalCount, tableName);
            }
            DbConnection dbConn = null;
            DbDataReader dr = Sql.ExecuteSQLGetDR(ref dbConn, "select * " + fromText);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (dr.Read())
                {
                    int v3ID = GetValueI(dr, "ID");
                    if ((++currentCount % ModCounter == 0) && (_callback != null))
                    {
                        _callback(currentCount, totalCount, logMessage + ": " + v3ID.ToString());
                    }
                    int v4ContactID = GetV4ContactIDFromV3StaffID(GetValueI(dr, "StaffID"));
                    if (v4ContactID <= 0)
                    {
                        continue;
                    }
                    Builder b = new Builder(dr, tableName);
                    b.AddValue("ContactID", v4ContactID);
                    addColumns(dr, b);
                    int v4ID = b.RunConversion(tableName, v3ID);
                    if (notesTable != null && v4ID > 0)
                    {
                        AddNotes(v4ID, notesTable, GetValue(dr, "Notes"), tableName, v3ID);
                    }
                }
            }
            finally
            {
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }

        #endregion

        #region Tech Incidents

        /// <summary>
        /// Imports v3 tech incidents as v4 incidents, each with one incident item of type Tech
        /// for the customer, its category and status from the 'TechIncident Category' and
        /// 'Tech Incident Status' classifications made from TechCategory and TechStatus, the
        /// staff member it is assigned to, and its details as the item's description. Customers
        /// and staff must be imported first.
        /// </summary>
        public void TechIncidents()
        {
            string tableName = "TechIncidents";
            string v4Spec = "Tech Incidents";
            string fromClause = "from " + tableName;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            int current = 0;
            int max = Sql.ExecuteGetFirstValue("select count(*) " + fromClause).Value;
            if (_callback != null)
            {
                _callback(current, max, tableName);
            }
            DbConnection connection = null;
            DbDataReader reader = Sql.ExecuteSQLGetDR(ref connection, "select * " + fromClause);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                int incidentItemNumber = new TIncidentItem().GetNextIncidentNumber();
                int incidentNumber = new TIncident().GetNextIncidentNumber();
                int categoryParentID = GetV4ClassificationParentID("TechIncident Category");
                int statusParentID = GetV4ClassificationParentID("Tech Incident Status");

                while (reader.Read())
                {
                    int v3id = GetValueI(reader, "ID");
                    if ((++current % ModCounter) == 0 && _callback != null)
                    {
                        _callback(current, max, v4Spec + ": " + v3id.ToString());
                    }

                    int v3CustID = GetValueI(reader, "CustID");
                    int addressLinkID = GetV4AddressLinkIDFromV3CustID(v3CustID);
                    int companyID = GetV4CompanyIDFromV3CustID(v3CustID);
                    int v4UserID = GetV4UserIDFromV3UserID(GetValueI(reader, "UserID"));
                    int v4StaffID = GetV4ContactIDFromV3StaffID(GetValueI(reader, "StaffID"));
                    DateTime incidentDate = GetValueDT(reader, "IncidentDate");
                    bool closed = GetValueB(reader, "Closed");
                    string details = GetValue(reader, "Details");
                    string title = GetValue(reader, "Title");
                    if (string.IsNullOrEmpty(title))
                    {
                        title = "V3 Tech Incident";
                    }

                    Builder incidentBuilder = new Builder(reader, "Incident");
                    incidentBuilder.AddValue("IncidentNumber", incidentNumber++);
                    incidentBuilder.AddValue("AddressLinkID", addressLinkID);
                    incidentBuilder.AddValue("LocationAddressID", addressLinkID);
                    incidentBuilder.AddValue("LocationAddressLinkID", addressLinkID);
                    incidentBuilder.AddValue("CreatedByID", v4UserID);
                    incidentBuilder.AddValue("CreatedDateTime", incidentDate);
                    incidentBuilder.AddValue("CompanyID", companyID);
                    incidentBuilder.DCUserID = v4UserID;
                    int incidentID = incidentBuilder.RunConversion(tableName, v3id);
                    if (incidentID <= 0)
                    {
                        continue;
                    }

                    Builder builder = new Builder(reader, "IncidentItem");
                    builder.AddValue("IncidentItemNumber", incidentItemNumber++);
                    builder.AddValue("AddressLinkID", addressLinkID);
                    builder.AddValue("LocationAddressID", addressLinkID);
                    builder.AddValue("LocationAddressLinkID", addressLinkID);
                    builder.AddValue("ResponsibleContactID", v4StaffID);
                    builder.AddValue("Description_PlainText", details ?? "");
                    builder.AddValue("Description_HTML", details ?? "");
                    builder.AddColumn("Resolution", "Resolution");
                    builder.AddValue("IncidentType", TIncidentItem.eIncidentType.Tech.ToString());
                    builder.AddValue("Outgoing", false);
                    builder.AddValue("TypeClassificationID", GetV4ClassificationFromClassifications(GetValueI(reader, "Category"), categoryParentID, "TechCategory"));
                    builder.AddValue("StatusClassificationID", GetV4ClassificationFromClassifications(GetValueI(reader, "Status"), statusParentID, "TechStatus"));
                    builder.AddValue("CompanyID", companyID);
                    builder.AddValue("IncidentID", incidentID);
                    builder.AddValue("Title", title);
                    builder.AddValue("InProgress", false);
                    builder.AddValue("DateCreated", incidentDate);
                    builder.AddValue("IsTemplate", false);
                    builder.AddValue("Open", !closed);
                    if (closed)
                    {
                        builder.AddColumn("ClosedDate", "ClosedDate");
                    }
                    builder.DCUserID = v4UserID;
                    builder.RunConversion(tableName, v3id);
                }
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        #endregion
    }
}
