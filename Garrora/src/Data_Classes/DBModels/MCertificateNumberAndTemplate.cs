/*
 * Holds certificate numbers together with the template details needed to show them, in two forms
 * that both implement IIsCertificateNumber. The settable MBase model is filled by MDBGetter from a
 * query joining CertificateNumber to live VerifiedTemplate rows. Its two static methods differ
 * only in returning unused or used numbers for one schema GUID. The Light form is a read-only copy
 * built through its constructor, with no ID and no query of its own.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Data_Classes.DBModels
{
    public class MCertificateNumberAndTemplate : MBase, Garrora.Interfaces.IIsCertificateNumber
    {
        /// <summary>
        /// Backing fields for the properties below; each property reads and writes its field with
        /// no checks.
        /// </summary>
        private int _ID;
        private string _SchemaGUID;
        private string _Description;
        private string _ShortCode;
        private string _BaseColourHex;
        private string _CreatedFromOrderNumber;
        private bool _Used;
        private int _Number;

        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public string SchemaGUID
        {
            get { return _SchemaGUID; }
            set { _SchemaGUID = value; }
        }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        public string ShortCode
        {
            get { return _ShortCode; }
            set { _ShortCode = value; }
        }
        public string BaseColourHex
        {
            get { return _BaseColourHex; }
            set { _BaseColourHex = value; }
        }
        public string CreatedFromOrderNumber
        {
            get { return _CreatedFromOrderNumber; }
            set { _CreatedFromOrderNumber = value; }
        }
        public bool Used
        {
            get { return _Used; }
            set { _Used = value; }
        }
        public int Number
        {
            get { return _Number; }
            set { _Number = value; }
        }

        /// <summary>
        /// Both the number and its template must be not deleted, not archived and not draft, and
        /// only numbers whose Used is false come back. The schema text is placed inside quotes, so
        /// it must equal the stored SchemaGUID string.
        /// </summary>
        public static List<MCertificateNumberAndTemplate> GetUnusedNumbersForType(string Schema)
        {
            string q = Garrora.Data.Sql.Format(
                    "Select CN.ID, CN.SchemaGUID, CN.Number, CreatedFromOrderNumber, VT.Description, VT.ShortCode, VT.BaseColourHex " +
                    "From CertificateNumber As CN " +
                    "Inner Join (Select * From VerifiedTemplate Where Deleted = {false} And Archived = {false} And [__Draft] = {false}) As VT On VT.SchemaGUID = CN.SchemaGUID "
                    + "Where CN.Archived = {false} And CN.Deleted = {false} And CN.[__Draft] = {false} And CN.SchemaGUID = '{0}' And CN.Used = {false}",
                    Schema);
            MDBGetter<MCertificateNumberAndTemplate> g = new MDBGetter<MCertificateNumberAndTemplate>();
            return g.GetList(q);
        }
        /// <summary>
        /// Identical to GetUnusedNumbersForType except for the final Used = {true} condition.
        /// Together the two methods split a schema's live numbers by use.
        /// </summary>
        public static List<MCertificateNumberAndTemplate> GetUsedNumbersForType(string Schema)
        {
            string q = Garrora.Data.Sql.Format(
                    "Select CN.ID, CN.SchemaGUID, CN.Number, CreatedFromOrderNumber, VT.Description, VT.ShortCode, VT.BaseColourHex " +
                    "From CertificateNumber As CN " +
                    "Inner Join (Select * From VerifiedTemplate Where Deleted = {false} And Archived = {false} And [__Draft] = {false}) As VT On VT.SchemaGUID = CN.SchemaGUID "
                    + "Where CN.Archived = {false} And CN.Deleted = {false} And CN.[__Draft] = {false} And CN.SchemaGUID = '{0}' And CN.Used = {true}",
                    Schema);
            MDBGetter<MCertificateNumberAndTemplate> g = new MDBGetter<MCertificateNumberAndTemplate>();
            return g.GetList(q);
        }

        /// <summary>
        /// Gives output such as "ID - 12, Number - 1043, User - False", with the Used flag printed
        /// under the label User.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ID - {0}, Number - {1}, User - {2}", ID, Number, Used);
        }

    }

    /// <summary>
    /// Has no setters and does not derive from MBase, so its values are fixed once the constructor
    /// has run.
    /// </summary>
    public class MCertificateNumberAndTemplateLight : Garrora.Interfaces.IIsCertificateNumber
    {
        private string _SchemaGUID;
        private string _Description;
        private string _ShortCode;
        private string _BaseColourHex;
        private string _CreatedFromOrderNumber;
        private bool _Used;
        private int _Number;

        public string SchemaGUID
        {
            get { return _SchemaGUID; }
        }
        public string Description
        {
            get { return _Description; }
        }
        public string ShortCode
        {
            get { return _ShortCode; }
        }
        public string BaseColourHex
        {
            get { return _BaseColourHex; }
        }
        public string CreatedFromOrderNumber
        {
            get { return _CreatedFromOrderNumber; }
        }
        public bool Used
        {
            get { return _Used; }
        }
        public int Number
        {
            get { return _Number; }
        }

        /// <summary>
        /// Arguments map in order, with prefix becoming ShortCode and ordeRef becoming
        /// CreatedFromOrderNumber. Nothing is validated, so nulls are stored as given.
        /// </summary>
        public MCertificateNumberAndTemplateLight(string schema, string description, string prefix, string baseColourHex, string ordeRef, bool used, int number)
        {
            _SchemaGUID = schema;
            _Description = description;
            _ShortCode = prefix;
            _BaseColourHex = baseColourHex;
            _CreatedFromOrderNumber = ordeRef;
            _Used = used;
            _Number = number;
        }

        /// <summary>
        /// Uses the same format as the full model without the ID, which this type does not carry.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Number - {0}, User - {1}", Number, Used);
        }
    }
}
