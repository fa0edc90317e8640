/*
 * Loads signature rows into Signatures objects, skipping rows whose ImageData is 'NODATA' and
 * keeping only Type 0 or 1. The count query applies the same filter, so GetCount agrees with the
 * number of rows GetData returns.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Garrora.Data.ELLATRAObjects
{
    public class Signatures : ELLATRAConversionPropertyBase
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Position { get; set; }

        public override string GetDataQuery
        {
            get { return "Select ID, [Name], [Position] From Signatures Where ImageData <> 'NODATA' and (Type = 0 or Type = 1)"; }
        }

        public override string GetCountQuery
        {
            get { return "select count(id) from Signatures Where ImageData <> 'NODATA' and (Type = 0 or Type = 1)"; }
        }

        public override void LoadSpecificData<T>(DbDataReader reader, List<T> list)
        {
            Signatures tmp;
            // reader[0] as int? turns a null or non-Int32 ID into 0 instead of throwing.
            tmp = new Signatures()
            {
                ID = (reader[0] as int?).GetValueOrDefault(),
                Name = reader[1].ToString(),
                Position = reader[2].ToString()
            };
            list.Add(tmp as T);
        }
    }
}
