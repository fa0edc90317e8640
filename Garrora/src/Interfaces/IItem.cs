/*
 * Contract for a line item that belongs to a TBase parent, carrying quantity, price, part
 * reference and three description forms, plus event-container hooks and a Lock call that returns a
 * bool.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IItem
    {
        #region Methods (3)
        void AddEventContainer(Garrora.Components.TDataEventContainer deh);
        void RemoveEventContainer(Garrora.Components.TDataEventContainer deh);
        bool Lock(bool raiseExceptionOnLockError);
        #endregion Methods

        #region Properties (9)

        [Remote.RemoteFieldListDefinition("Description", "", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, false, null, null, false)]
        string Description_PlainText { get; set; }

        int ID { get; }
        TBase ParentObject { get; set; }
        decimal Quantity { get; set; }
        string PartRef { get; set; }
        string Description { get; set; }
        decimal Price { get; set; }
        string Description_Formatted { get; set; }
        int AddedUserID { get; }
        #endregion Properties
        /// <summary>
        /// Write-only here, so code holding just an IItem can set the tax code but not read it;
        /// IMaterialItem and IMiscItem redeclare it with a getter.
        /// </summary>
        int TaxCodeID { set; }
    }
}
