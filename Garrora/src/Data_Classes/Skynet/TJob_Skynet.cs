using System;
using System.Runtime.Serialization;
using Garrora.Data.SchemaManagement.Schemas;

namespace Garrora.Data_Classes.Skynet
{
    /// <summary>
    /// Only members marked DataMember are serialized by the DataContract serializer.
    /// </summary>
    [DataContract]
    public class TJob_Skynet : Data.TJob, Interfaces.IDummyTBaseObject
    {
        [DataMember]
        public override bool  Complete  { get; set; }
		[DataMember]
		public override DateTime? CallDate { get; set; }
        // this propety is for workflow datasource
        // some columns are dependent by dynamicly added column
        // when config is update there are not column in db
        // columns for bind
        public string[,] Columns { get { return SchemaCache.GetColumns(this.GetType().BaseType); } }

        /// <summary>
        /// Defaults are set before the insert so they are stored. The insert runs with identity
        /// insert Off, so the database assigns the ID.
        /// </summary>
        public override void Add(bool CreateDraft, bool setVariousSelectListDefaults)
        {
			SetDefaultValues(setVariousSelectListDefaults);
			base.Add(CreateDraft, Data.TBase.eIdentityInsertMode.Off);
        }

        /// <summary>
        /// Accepts every property change without a privilege check.
        /// </summary>
        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            return true;
        }
    }
}
