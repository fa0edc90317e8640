/*
 * Lets the user pick, add, copy and remove rows of a list held in one GarroraProperty, whose value
 * is a List of GarroraListRow. The box shows the rows through a BindingList over that same list,
 * and each row is labelled by its Display value, which is taken from the field named by
 * DisplayMember. A user selection raises OnGarroraSelectionChanged and subscribes to the selected
 * row's display field, so renaming a row updates its label; SetSelected changes the selection
 * without doing either. AddItem and RemoveItem edit the list in place and then rebind.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.CertificateBuilder.Core.Helpers;
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace NorvaRo.Controls
{
    public class CertTypedComboBox : ComboBox, IHasBinding, IDisposable
    {
        public delegate void OnGarroraSelectionChangedHandler(CertTypedComboBox sender, GarroraListRow selectedRow, TypedDropdownControl source);
        public event OnGarroraSelectionChangedHandler OnGarroraSelectionChanged;
        GarroraProperty Property;
        bool DisableSelctionChangedEvent;
        BindingList<GarroraListRow> items;
        public List<GarroraListRow> ListValues { get; set; }

        public TypedDropdownControl DropDown { get; set; }
        public string DisplayMember { get; set; }

        public TAuxiliaryData.eAuxiliaryDataType LibraryLookupType
        {
            get
            {
                // The template names the library type by the enum member's name.
                TAuxiliaryData.eAuxiliaryDataType type;
                return System.Enum.TryParse(this.DropDown.LibrayLookupType, out type) ? type : TAuxiliaryData.eAuxiliaryDataType.Unknown;
            }
        }

        public Certificate ParentCertificate { get; private set; }
        public CertificateType BoundType { get; set; }

        ActionButtonContainer ActionButtons { get; set; }

        public BaseControl ControlDescriptor { get { return DropDown; } }

        public bool FirstItemNeedsCreating { get; set; }

        public string PropertyName
        {
            get { return Property?.PropertyName; }
        }

        public bool IsUnlockable
        {
            get
            {
                if (ControlDescriptor == null)
                    return true;

                return ControlDescriptor.IsUnlockable;
            }
        }
        
        public void SetLocked(bool locked)
        {
            IsReadOnly = locked;
            if (ActionButtons != null)
            {
                ActionButtons.SetLocked(locked);
            }
        }
        
        public void SetActionButtons(ActionButtonContainer buttons)
        {
            ActionButtons = buttons;
        }

        public CertTypedComboBox(TypedDropdownControl dropdown, GarroraProperty property, Certificate parentCert) : base()
        {
            ParentCertificate = parentCert;
            Property = property;
            DropDown = dropdown;
            double btnSize = 25;
            double nButtons = 0;
            if (DropDown.AllowAdd)
                nButtons++;
            if (DropDown.AllowDelete)
                nButtons++;
            if (DropDown.Actions.Count > 0)
                nButtons++;
            // Each enabled action button takes 25 units from the rendered width; with AllowAdd and
            // AllowDelete and no actions, a width of 200 leaves 150.
            this.Width = dropdown.RenderWidth - (nButtons * btnSize);
            DisplayMember = DropDown.DisplayMemberName;
            this.DisplayMemberPath = "Display";

            //if we have a property go get the value
            if(Property!=null)
            {
                // The property's value must be a List of GarroraListRow. The box works on that
                // list itself, so edits made here change the property's value.
                ListValues = Property.getValue() as List<GarroraListRow>;
                // The row type is looked up by the binding's ListType among the certificate's
                // types.
                BoundType = parentCert.Types.Find(o => o.TypeName == dropdown.Binding.ListType);
               
                if(BoundType!=null)
                {
                    if(ListValues.Count==0) // if we have nothing in the list flag that the first row needs creating
                    {
                        FirstItemNeedsCreating = true;
                    }
                    else
                    {
                        // Rows that already exist are checked against the row type.
                        foreach(GarroraListRow row in ListValues)
                        {
                            row.VerifyRowProperties(BoundType);
                        }
                    }
                }

                RefreshBinding();

            }

        }



        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // A read-only box returns before the base call, so no SelectionChanged is raised
            // either.
            if (IsReadOnly)
                return;

            // SetSelected raises this flag, so selection set from code neither raises
            // OnGarroraSelectionChanged nor moves the display subscription.
            if (!DisableSelctionChangedEvent)
            {
                var selectedItem = this.SelectedItem as GarroraListRow;
                if (selectedItem != null)
                {
                    OnGarroraSelectionChanged?.Invoke(this, selectedItem, DropDown);
                    //if we swap to a different reference we need to detach the event to protect against memory leaks
                    if(displayMemebrProperty !=null)
                        displayMemebrProperty.OnPropertyChanged -= OnDispalyMemebrChanged;
                    // The new row's display field is watched so that edits to it refresh the row's
                    // label.
                    displayMemebrProperty = selectedItem.GetProperty(DisplayMember);
                    if(displayMemebrProperty!=null)
                        displayMemebrProperty.OnPropertyChanged += OnDispalyMemebrChanged;
                }
            }
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Raising "Display" on the selected row makes the box, which shows each row's Display
        /// member, draw the new name.
        /// </summary>
        private void OnDispalyMemebrChanged(GarroraProperty property)
        {
            ((GarroraListRow)this.SelectedItem).RaisePropertyChanged("Display");
        }

        GarroraProperty displayMemebrProperty;
        public void RaisePropertyChange()
        {
            if (Property != null)
            {
               
                Property.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// After removal, the same position is selected, or the previous one if the last row was
        /// removed: removing index 2 of three rows selects index 1, and removing the only row
        /// clears the selection.
        /// </summary>
        internal void RemoveItem(GarroraListRow clr)
        {
            int index = ListValues.IndexOf(clr);
            ListValues.Remove(clr);
            if (index >= ListValues.Count)
                index--;
            if (index >= 0 && index < ListValues.Count)
                SelectedItem = ListValues[index];
            else
                SelectedItem = null;
            RefreshBinding();
        }

        /// <summary>
        /// A row whose display field is empty or absent gets a placeholder built from the item
        /// count: with four items shown, it becomes "DB005--". Auto numbers are then filled in
        /// against the rows already in the list, before the new row joins it. A bound Property is
        /// required, since its change is raised after rebinding.
        /// </summary>
        internal void AddItem(GarroraListRow clr, bool select = true)
        {
           
            clr.SetDisplayField(DisplayMember);
            GarroraProperty __prop = clr.GetProperty(DisplayMember);
            if(__prop!=null)
            {
                if (__prop.isEmpty())
                    __prop.setValue(string.Format("DB{0:000}--", this.Items.Count + 1));
            }
            else
                clr.SetPropertyValue(DisplayMember, string.Format("DB{0:000}--", this.Items.Count + 1));

            AutoNumberProcessor anp = new AutoNumberProcessor(ParentCertificate, ListValues, DropDown.Binding);
            if(anp.HasAutoNumbers())
            {
                anp.ProcessAutoNumbers(clr);
            }
            ListValues.Add(clr);
            RefreshBinding();
            Property.RaisePropertyChanged();

            // Selecting the row raises OnGarroraSelectionChanged through OnSelectionChanged.
            if (select)
                SelectedItem = clr;
        }

        /// <summary>
        /// Clearing the selection first means that re-selecting the same first row still counts as
        /// a change, so listeners run again.
        /// </summary>
        public void SelectFirstItem()
        {
            if(ListValues.Count>0)
            {
                SelectedItem = null;
                SelectedItem = ListValues[0];
            }
        }

        public void BuildDefaultFirstRow()
        {
           
            // Nothing is added when the row type was not found.
            if (BoundType!=null)
            {
                GarroraListRow clr = new GarroraListRow();
                clr.BuildRowFromParent(BoundType, null);
                AddItem(clr);
            }
        }

        public void CopyRow()
        {
            // The copy goes through AddItem, so it gets auto numbers and becomes the selected row.
            var garroraListRow = ObjectCopy.Copy(SelectedItem as GarroraListRow);
            AddItem(garroraListRow);
        }

        /// <summary>
        /// A new BindingList wraps ListValues without copying it, and assigning it as ItemsSource
        /// makes the box reload. Each row's display field is reset first so its label matches
        /// DisplayMember. With no list, an empty one is shown.
        /// </summary>
        public void RefreshBinding()
        {
            if (ListValues != null)
            {
                items = new BindingList<GarroraListRow>(ListValues);
                //move to new position setting up bindings we need to refresh the diplay value
                foreach(GarroraListRow clr in ListValues)
                {
                    clr.SetDisplayField(DisplayMember);
                } 

            }
            else
            {
                items = new BindingList<GarroraListRow>();
            }

            ItemsSource = items; 
        }

        /// <summary>
        /// This reloads ListValues from the new property but does not rebind; RefreshBinding must
        /// follow for the box to show the new rows.
        /// </summary>
        public void SetBinding(GarroraProperty bindingProperty)
        {
            Property = bindingProperty;
            if (Property != null)
            {
                ListValues = Property.getValue() as List<GarroraListRow>;
            }
        }

        public GarroraProperty GetBinding()
        {
            return Property;
        }

        /// <summary>
        /// The flag makes OnSelectionChanged skip the event and the display subscription while the
        /// selection is set from code.
        /// </summary>
        internal void SetSelected(GarroraListRow selectedRow)
        {
            DisableSelctionChangedEvent = true;
            RefreshBinding(); // this shouldnt be needed we should have updated values
            this.SelectedItem = selectedRow;
            DisableSelctionChangedEvent = false;
        }

        /// <summary>
        /// This only drops the selection-changed subscribers; the display field subscription stays
        /// in place.
        /// </summary>
        public void Dispose()
        {
            OnGarroraSelectionChanged = null;
        }

        internal GarroraListRow getSelected()
        {
            return this.SelectedItem as GarroraListRow;
        }
    }
}
