/*
 * Maps rows of the ClientMain table into ClientMainCompany objects for the generic loader in the
 * base class. GetDataQuery supplies the select and GetCountQuery the row count. LoadSpecificData
 * turns the reader's current row into one instance and appends it to the caller's list.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Garrora.Data.ELLATRAObjects
{
    public class ClientMainCompany : ELLATRAConversionPropertyBase
    {

        #region Public Members

        public int ID { get; set; }
        public string CompanyName { get; set; }
        public string PostCode { get; set; }

        #endregion

        #region Overridden Methods

        public override void LoadSpecificData<T>(DbDataReader reader, List<T> list)
        {
            // Columns are read by position, so the order must match GetDataQuery: 0 is ID, 1 is
            // CompanyName and 2 is PostCode. GetInt32 throws on a null ID, while a null text
            // column becomes an empty string through DBNull.ToString.
            ClientMainCompany tmp = new ClientMainCompany()
                {
                    ID = reader.GetInt32(0),
                    CompanyName = reader[1].ToString(),
                    PostCode = reader[2].ToString()
                };
            list.Add(tmp as T);
        }

        public override string GetDataQuery
        {
            get { return "Select ID, CompanyName, PostCode From ClientMain";}
        }

        public override string GetCountQuery
        {
            get { return "select count(id) from ClientMain"; }
        }

        #endregion
    }
}
