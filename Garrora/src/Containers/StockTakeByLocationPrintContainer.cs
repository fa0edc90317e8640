/*
 * Holds the product locations, print and stock take dates, and a category/location heading for a
 * stock take report listed by location. It exposes them to printing through IIsPrintable, which
 * gives a fixed print name, filename and table name and returns the container itself as the
 * printed object. The location list starts empty rather than null, so callers can add to it
 * directly.
 */
using System;
using System.Collections.Generic;

using Garrora.Interfaces;
using Garrora.Data;

namespace Garrora.Containers
{
    public class StockTakeByLocationPrintContainer : IIsPrintable
    {
        public string OutputFilename
        {
            get
            {
                return "StocktakeByLocation";
            }
        }
        public List<TProductLocation> Locations { get; set; }
        public StockTakeByLocationPrintContainer()
        {
            Locations = new List<TProductLocation>();
        }
        public DateTime PrintDate { get; set; }
        public DateTime StockTakeDate { get; set; }
        public string CategoryLocationInfo { get; set; }
        #region IIsPrintable Members

        public string PrintName
        {
            get { return "Stock Take By Location"; }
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
