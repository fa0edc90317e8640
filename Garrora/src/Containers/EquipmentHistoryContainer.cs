/*
 * Wraps one piece of equipment as a printable history report that can be narrowed to a date
 * window. The four list properties each return the equipment's own collection when
 * HistoryStartDate is null, and otherwise a new list of the records whose start or end date falls
 * inside the window. Company and address text are read through the equipment's address on each
 * access. The IIsPrintable members give the report a fixed print name, output filename and table
 * name, and return this container as the object to print.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.Containers
{
    public class EquipmentHistoryContainer : IIsPrintable
    {
        private TEquipment equipment;

        public DateTime? HistoryStartDate { get; set; }
        public DateTime? HistoryEndDate { get; set; }
        public TEquipment Equipment
        {
            get { return equipment; }
            set { equipment = value; }
        }

        public string CompanyName
        {
            // Each link in the chain is dereferenced directly, so a null Equipment, Address or
            // Company throws instead of giving an empty name.
            get { return this.Equipment.Address.Company.DisplayName; }
        }

        public string AddressOneLine
        {
            get { return this.Equipment.Address.AddressOneLine;  }
        }

        public List<TJob> Jobs
        {
            get
            {
                // Only the start date decides whether to filter. If a start date is set but the
                // end date is null, each comparison against HistoryEndDate is false under lifted
                // nullable comparison, so no record matches.
                if (HistoryStartDate == null)
                {
                    // Returns Equipment.Jobs as it stands, whereas the filtered branch gets a new
                    // list from FindAll.
                    return Equipment.Jobs;
                }
                else
                {
                    // A record matches if either endpoint lies inside the inclusive window. With a
                    // window from day 10 to day 20, a job from day 5 to day 12 matches by its end
                    // date. A job from day 5 to day 25 spans the whole window but matches neither
                    // test, so it is left out.
                    return Equipment.Jobs.FindAll(j =>
                        (j.StartDate >= this.HistoryStartDate && j.StartDate <= this.HistoryEndDate) || 
                        (j.EndDate >= this.HistoryStartDate && j.EndDate <= this.HistoryEndDate));
                }
            }
        }

        /// <summary>
        /// Uses the same start-or-end-in-window filter as Jobs, applied to contract visits.
        /// </summary>
        public List<TContractVisit> ContractVisits
        {
            get
            {
                if (HistoryStartDate == null)
                {
                    return Equipment.ContractVisits;
                }
                else
                {
                    return Equipment.ContractVisits.FindAll(j =>
                        (j.StartDate >= this.HistoryStartDate && j.StartDate <= this.HistoryEndDate) ||
                        (j.EndDate >= this.HistoryStartDate && j.EndDate <= this.HistoryEndDate));
                }
            }
        }

        /// <summary>
        /// Uses the same window filter, applied to the equipment's F-gas log entries.
        /// </summary>
        public List<TFGas> FGasLogs
        {
            get
            {
                if (HistoryStartDate == null)
                {
                    return Equipment.FGasLogs;
                }
                else
                {
                    return Equipment.FGasLogs.FindAll(j =>
                        (j.StartDate >= this.HistoryStartDate && j.StartDate <= this.HistoryEndDate) ||
                        (j.EndDate >= this.HistoryStartDate && j.EndDate <= this.HistoryEndDate));
                }
            }
        }

        /// <summary>
        /// Uses the same window filter, applied to quotes.
        /// </summary>
        public List<TQuote> Quotes
        {
            get
            {
                if (HistoryStartDate == null)
                {
                    return Equipment.Quotes;
                }
                else
                {
                    return Equipment.Quotes.FindAll(j =>
                        (j.StartDate >= this.HistoryStartDate && j.StartDate <= this.HistoryEndDate) ||
                        (j.EndDate >= this.HistoryStartDate && j.EndDate <= this.HistoryEndDate));
                }
            }
        }


        #region IIsPrintable Members

        public string PrintName
        {
            get { return "Equipment History"; }
        }

        public string OutputFilename
        {
            get
            {
                return "EquipmentHistory";
            }
        }


        public Type PrintType
        {
            // Gives the runtime type of the instance, so a subclass reports its own type.
            get { return this.GetType(); }
        }

        public string PrintDatabaseTableName
        {
            get { return "ONID"; }
        }

        public object GetInternalObject
        {
            get { return this; }
        }

        public bool UseInternalObjectAsRoot
        {
            get { return false; }
        }

        #endregion
    }
}
