/*
 * Collects stock take result lines, along with print and stock take dates and a category/location
 * heading, into a printable report. It exposes them through IIsPrintable, which gives a fixed
 * print name, filename and table name and returns the container itself as the object to print.
 */
using System;
using System.Collections.Generic;
using Garrora.Interfaces;

namespace Garrora.Containers
{
    public class StockTakeResultPrintContainer : IIsPrintable
    {
        public List<StockTakeResultItemPrintContainer> Items { get; set; }

        public string OutputFilename
        {
            get
            {
                return "StockTakeResults";
            }
        }

        /// <summary>
        /// Items starts as an empty list, so callers can add lines straight away.
        /// </summary>
        public StockTakeResultPrintContainer()
        {
            Items = new List<StockTakeResultItemPrintContainer>();  
            
        }
        public DateTime PrintDate { get; set; }
        public DateTime StockTakeDate { get; set; }
        public string CategoryLocationInfo { get; set; }
        #region IIsPrintable Members

        public string PrintName
        {
            get { return "Stock Take Result"; }
        }

        public Type PrintType
        {
            // Gives the runtime type of the instance.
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
