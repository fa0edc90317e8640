using System.Collections.Generic;
using System.Windows.Controls;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using NorvaRo.HelperWindow.Lookup;
using NorvaRo.HelperWindow.ResultContainers;
using static NorvaRo.BuildCertificate.Builder;

namespace WelviMex.Views.Equipment
{
    /// <summary>
    /// The certificate window's lookup for equipment (TEquipment): the equipment at the
    /// certificate's site (or of its company; all of it when neither is chosen) is listed, and the
    /// chosen one fills the lookup's fields.
    /// </summary>
    public class CertificateEquipmentSelection : Garrora.ControlLibrary.Window.GarroraBaseWindow, ILookupWindow
    {
        private readonly ListView lvEquipment;
        private LookupProcess process;
        private PropertyMap map;

        public event OnItemSelectedHandler OnItemSelected;

        public CertificateEquipmentSelection()
        {
            var form = new WelviMex.Views.Certificates.HelperWindowForm(this, "Select Equipment", Select);
            var columns = new GridView();
            // Each header is the property name, and each column binds to the TEquipment property
            // of that name.
            foreach (var name in new[] { nameof(TEquipment.Description), nameof(TEquipment.Make), nameof(TEquipment.Model), nameof(TEquipment.Serial), nameof(TEquipment.PlantLocation), nameof(TEquipment.AddressSiteDescription) })
            {
                columns.Columns.Add(new GridViewColumn { Header = name, DisplayMemberBinding = new System.Windows.Data.Binding(name) });
            }
            lvEquipment = form.Add(null, new ListView { View = columns, Height = 350, MinWidth = 600, SelectionMode = SelectionMode.Single });
            // A double click selects the same way as the form's OK action.
            lvEquipment.MouseDoubleClick += (s, e) => Select();
        }

        public void Init(LookupProcess process, ControlLookupInfo cInfo, PropertyMap map)
        {
            this.process = process;
            this.map = map;

            List<TEquipment> list = null;
            GarroraDBProperty source = null;
            // The source is the DB property named by the first input parameter of the first lookup
            // step. Any missing link leaves it null.
            if (process != null && process.Steps.Count > 0 && process.Steps[0].InputParams != null && process.Steps[0].InputParams.Count > 0)
            {
                source = map?.FindDBProperty(process.Steps[0].InputParams[0].PropertyName);
            }
            // For an address source, the equipment sharing that address's Grouping is listed. The
            // address is read from the database here.
            if (source != null && source.GarroraID > 0 && source.GarroraClassType == nameof(TAddress))
            {
                list = TEquipment.GetList(new TAddress(source.GarroraID, TBase.DefaultReadOption).Grouping);
            }
            else if (source != null && source.GarroraID > 0 && source.GarroraClassType == nameof(TCompany))
            {
                // For a company source, the whole equipment list is read and then filtered by
                // CompanyID.
                list = TEquipment.GetList().FindAll(o => o.CompanyID == source.GarroraID);
            }
            else
            {
                // No source, an ID of 0 or less, or any other class type lists all equipment.
                list = TEquipment.GetList();
            }
            lvEquipment.ItemsSource = list;
        }

        private void Select()
        {
            var equipment = lvEquipment.SelectedItem as TEquipment;
            if (equipment == null)
            {
                // With nothing selected the window stays open and no event is raised.
                return;
            }
            // The lookup is processed against the same process and map that Init received.
            OnItemSelected?.Invoke(new BasicResult<TEquipment>(equipment).ProcessLookup(process, map, true));
            DialogResult = true;
        }
    }
}
