using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;

namespace WelviMex.Views.DBDesigner
{
    /// <summary>
    /// Wrapper that provides the PropertyMap, the layout data and the auxiliary data
    /// </summary>
    public class EditorContainer
    {
        /// <summary>
        /// Holds the "DistributionBoards" list that the designer window edits.
        /// </summary>
        public PropertyMap PropertyMap { get; set; }

        public DBLayoutData DataMap { get; set; }

        public TAuxiliaryData AuxData { get; set; }

        /// <summary>
        /// Layout and auxiliary data may be null; Init passes null for both.
        /// </summary>
        public EditorContainer(PropertyMap pMap, DBLayoutData dMap, TAuxiliaryData auxData)
        {
            this.PropertyMap = pMap;
            this.DataMap = dMap;
            this.AuxData = auxData;
        }
    }
}
