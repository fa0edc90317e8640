/*
 * Turns a diary row into an object with Start and ReminderStart, and derives how far before Start
 * the reminder falls, both as a count of whole minutes and as a point in time. LoadDataSpecific
 * copies the two columns by field name. The dependent properties read only those two values, and
 * BuildResultSpecific joins nothing.
 */
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    public class XDiary : XBase
    {
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TDiary)].DatabaseTable;
            }
        }

        public override TSearch GetSearchObject()
        {
            throw new NotImplementedException();
        }

        #region Database Fields
        [XField("ReminderStart")]
        public DateTime ReminderStart { get; private set; }

        [XField("Start")]
        public DateTime Start { get; private set; }

        #endregion Database Fields

        #region Dependent Properties

        [XPropertyDependency("this", new string[] { "Start", "ReminderStart" })]
        public int ReminderStartAsInt
        {
            get
            {
                // Whole minutes from ReminderStart to Start, truncated toward zero. For example,
                // Start 10:00:00 and ReminderStart 09:44:30 give 15.5 minutes, which becomes 15.
                // If ReminderStart is later than Start, the result is negative. Convert.ToInt32
                // throws OverflowException if the minutes exceed the int range.
                return Convert.ToInt32(Math.Truncate((Start - ReminderStart).TotalMinutes));
            }
        }

        [XPropertyDependency("this", new string[] { "Start", "ReminderStart" })]
        public DateTime? ReminderStartDateTime
        {
            get
            {
                // Subtracts the truncated minutes from Start, so seconds are dropped. In the
                // example above, the result is 09:45:00, not the stored 09:44:30.
                return Start.AddMinutes(-1 * ReminderStartAsInt);
            }
        }

        #endregion Dependent Properties

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            #region X System Fields
            #endregion X System Fields
            #region Database Fields
            // Iterate over the fields - we don't know exatly what they are. 
            // The ordinal contains the position the field is defined in the database - 
            // which will (should, has to) be the exact same location within the DataReader - as given by GetOrdinal.
            foreach (FieldItem fieldItem in nonXBaseFieldItems)
            {
                // There is no default case, so field names other than these two pass through the
                // switch without effect.
                switch (fieldItem.FieldName)
                {
                    case "ReminderStart":
                        {
                            this.ReminderStart = XBase.XAssignValue(this.ReminderStart, dr[fieldItem.Ordinal]);
                            break;
                        }

                    case "Start":
                        {
                            this.Start = XBase.XAssignValue(this.Start, dr[fieldItem.Ordinal]);
                            break;
                        }
                }
            }
            #endregion Database Fields
        }
    }
}
