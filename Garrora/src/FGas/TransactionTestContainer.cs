/*
 * Records the outcome of checking one refrigerant allocation: the allocation being tested and any
 * error messages raised against it, each wrapped in a TransactionError.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.FGas
{
    public class TransactionTestContainer
    {
        private TRefrigerentAllocation _TransactionObject;
        /// <summary>
        /// Derived on each read rather than stored, so the container passes until the first
        /// AddError call and fails from then on.
        /// </summary>
        public bool TransactionPass { get { return this._Errors.Count == 0; } }
        internal TRefrigerentAllocation TransactionObject1 { get { return this._TransactionObject; } }
        private List<TransactionError> _Errors = new List<TransactionError>();

        public TransactionTestContainer(TRefrigerentAllocation transaction)
        {
            this._TransactionObject = transaction;
        }

        internal List<TransactionError> Errors { get { return this._Errors; } }

        internal void AddError(string error)
        {
            _Errors.Add(new TransactionError(error));
        }
    }

    class TransactionError
    {
        public string Error { get { return this._error; } }

        private string _error;

        public TransactionError(string error)
        {
            this._error = error;
        }
    }
}
