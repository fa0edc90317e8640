/*
 * Holds the batch-location records, print and stock take dates, and a category/location heading
 * for a stock take report listed by batch. It exposes them to printing through IIsPrintable, which
 * gives a fixed print name, filename and table name and returns the container itself as the
 * printed object. The batch list starts empty rather than null, so callers can add to it directly.
 */
using System;
using System.Collections.Generic;

using Garrora.Interfaces;
using Garrora.Data;

namespace Garrora.Containers
{
    public class StockTakeByBatchPrintContainer : IIsPrintable
    {
        public string OutputFilename
        {
            get
            {
                return "StocktakeByBatch";
            }
        }
        public List<TBatchLocationLink> Batches { get; set; }
        public StockTakeByBatchPrintContainer()
        {
            Batches = new List<TBatchLocationLink>();
        }
        public DateTime PrintDate { get; set; }
        public DateTime StockTakeDate { get; set; }
        public string CategoryLocationInfo { get; set; }
        #region IIsPrintable Members

        public string PrintName
        {
            get { return "Stock Take By Batch"; }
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
