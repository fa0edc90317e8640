/*
 * Holds the outcome of checking one cylinder: the cylinder itself, a result flag, two capacity
 * figures and a list of per-transaction added and removed amounts. TransactionAmount is a plain
 * record of one transaction's amounts, keyed by its ID. No calculation happens here, since every
 * value except Cylinder is set from outside.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.FGas
    {
    public class TransactionAmount
        {
        public decimal Added { get; set; }
        public decimal Removed { get; set; }

        public int TransactionID
            {
            get;
            set;
            }

        public TransactionAmount( decimal add, decimal remove, int id ) {
            this.Added = add;
            this.Removed = remove;
            this.TransactionID = id;
            }

        }




    public class CylinderTestResult
        {

        public enum eCylinderResult
            {
            Valid,
            Invalid,
            PotentialInvalid
            }

        public TCylinder Cylinder
            {
            get;
            private set;
            }

        public eCylinderResult Result
            {
            get;
            set;
            }

        public decimal Capacity
            {
            get;
            set;
            }

        public decimal FinalCapacity
            {
            get;
            set;
            }

        public List<TransactionAmount> Transactions
            {
            get;
            set;
            }

        /// <summary>
        /// Result starts as Valid and Transactions starts empty, so a result with nothing recorded
        /// reads as a valid cylinder with no transactions.
        /// </summary>
        public CylinderTestResult( TCylinder cylinder ) {
            this.Cylinder = cylinder;
            this.Result = eCylinderResult.Valid;

            this.Transactions = new List<TransactionAmount>();
            }

        }
    }
