/*
 * Maps each supported entity type, keyed by its exact Type, to its spell-check schema object.
 */
using Garrora.SpellChecker.Schemas;
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.SpellChecker
{
    public class GarroraSpellCheckerSchema : Dictionary<Type, SpellcheckSchema>
    {
        private bool hasLoaded = false;

        public bool HasLoaded
        {
            get { return hasLoaded; }
        }

        /// <summary>
        /// Must run only once per instance, because Dictionary.Add throws ArgumentException on an
        /// existing key; check HasLoaded first.
        /// </summary>
        public void Load()
        {
            this.Add(typeof(TSalesOrder), new SalesOrderSchema());
            this.Add(typeof(TJob),new JobSchema());
            this.Add(typeof(TQuote), new QuoteSchema());
            this.Add(typeof(TInvoice), new InvoiceSchema());

            hasLoaded = true;
        }
    }
}
