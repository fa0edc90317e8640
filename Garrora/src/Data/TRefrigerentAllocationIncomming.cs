/*
 * Defines an incoming refrigerant allocation that reuses TRefrigerentAllocation, takes its own
 * table and friendly name from TConst.ObjectMetadata, is marked IIsSyncable and adds an
 * IsSendToAll flag.
 */
using System.Data.Common;
using Garrora;
using Garrora.Interfaces;

namespace Garrora.Data
{
    public class TRefrigerentAllocationIncomming : TRefrigerentAllocation, IIsSyncable
    {
        #region GetObjectFriendlyName

        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRefrigerentAllocationIncomming)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TRefrigerentAllocationIncomming)].FriendlyName;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        #endregion

        #region properties

        /// <summary>
        /// IsSendToAll starts false on every new instance.
        /// </summary>
        public bool IsSendToAll { get; set; }
        #endregion

        public TRefrigerentAllocationIncomming() : base()
        {
        }

    }
}
