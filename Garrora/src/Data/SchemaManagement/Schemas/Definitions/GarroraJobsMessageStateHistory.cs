/*
 * Declares the jobs message state history table, bound to the Garrora.Data entity of the same
 * name. Unlike the other GalbeZo schemas shown, it leaves ApplicationTypes to the base.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class GalbeZoJobsMessageStateHistory : TableSchemaBase
    {
        public GalbeZoJobsMessageStateHistory()
            : base(typeof(Garrora.Data.GalbeZoJobsMessageStateHistory))
        {

        }

        /// <summary>
        /// MessageType is capped at 50 characters and Message at 200.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[EngineerPlanningID]" ,"[int] NULL"},
					{ "[FromDeviceGUID]" ,"[nvarchar](100) NULL"},
					{ "[ObjectVersionGUID]" ,"[nvarchar](100) NULL"},
					{ "[ObjectSyncGUID]" ,"[nvarchar](100) NULL"},
					{ "[MessageType]" ,"[nvarchar](50) NULL"},
					{ "[Message]" ,"[nvarchar](200) NULL"},
                };
    }
}
