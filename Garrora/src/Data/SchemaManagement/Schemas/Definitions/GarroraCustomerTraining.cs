/*
 * Declares the customer training table, bound to the Garrora.Data entity of the same name, with an
 * owning ID, a superseding ID, a training type and a decimal total.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class GalbeZoCustomerTraining : TableSchemaBase
    {
        /// <summary>
        /// A fresh empty list on each read.
        /// </summary>
        public override List<eDatabaseTypeRequired> ApplicationTypes => new List<eDatabaseTypeRequired>();

        public GalbeZoCustomerTraining()
            : base(typeof(Garrora.Data.GalbeZoCustomerTraining))
        {
        }

        public override string[,] Columns => new string[,]
                {
					{ "[Garrora4ID]" ,"[int] NULL"},
					{ "[SupersededByID]" ,"[int] NULL"},
					{ "[TrainingType]" ,"[nvarchar](200) NULL"},
					{ "[Total]" ,"[decimal](18,2) NULL"},
                };
    }
}
