using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using Garrora.CertificateBuilder.Core.CertificateCore;

namespace Garrora.CertificateBuilder.Core.Controls
{
    /// <summary>
    /// A drop-down of the rows of a list type (CertificateType), with add/delete buttons and the
    /// table actions of its menu.
    /// </summary>
    public class TypedDropdownControl : BaseControl
    {
        public string DisplayMemberName { get; set; }
        /// <summary>
        /// The library (auxiliary data) type the rows can be taken from.
        /// </summary>
        public string LibrayLookupType { get; set; }
        public bool AllowAdd { get; set; } = true;
        public bool AllowDelete { get; set; } = true;
        public string AddButtonText { get; set; } = "Add";
        public string DeleteButtonText { get; set; } = "Delete";
        public List<TableAction> Actions { get; set; } = new List<TableAction>();
    }

    /// <summary>
    /// A box filled from the database through a lookup process (company, address...).
    /// </summary>
    public class DBLookupControl : BaseControl
    {
        public enum eEditState
        {
            None,
            New,
            Edit
        }

        public LookupProcess LookupProcess { get; set; } = new LookupProcess();
        public string DisplayMember { get; set; }
        public string SQLWhere { get; set; }
        /// <summary>
        /// A certificate property whose value fills the search box when the lookup opens.
        /// </summary>
        public string PrepopulateProperty { get; set; }
        public bool AllowLookup { get; set; } = true;
        public bool AllowNew { get; set; }
        public bool IsEditable { get; set; } = true;
        /// <summary>
        /// The database part is hidden: the box shows only the certificate's value.
        /// </summary>
        public bool DBHidden { get; set; }
    }

    /// <summary>
    /// A fixed picture on the certificate window.
    /// </summary>
    public class ImageViewControl : BaseControl
    {
        [XmlIgnore]
        [JsonIgnore]
        public Image Image { get; set; }

        /// <summary>
        /// The image as PNG bytes, the form it is kept in.
        /// </summary>
        public byte[] ImageData
        {
            get
            {
                if (Image == null)
                {
                    return null;
                }
                using (var ms = new System.IO.MemoryStream())
                {
                    Image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    return ms.ToArray();
                }
            }
            set
            {
                Image = value == null ? null : Image.FromStream(new System.IO.MemoryStream(value));
            }
        }
    }

    /// <summary>
    /// One option of a group: ticking it sets the group's property to Value.
    /// </summary>
    public class GarroraRadioButton : BaseControl
    {
        public string Caption { get; set; }
        public string Group { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// The property the group sets: the button's own binding, else the group's name.
        /// </summary>
        public string GetPropertyname(Certificate cert)
        {
            if (!string.IsNullOrWhiteSpace(Binding?.PropertyName))
            {
                return Binding.PropertyName;
            }
            return Group;
        }
    }

    public class GarroraButton : BaseControl
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// One value of a drop-down: what is shown, what is stored and an optional image.
    /// </summary>
    public class PredefiedDropdownControlValue
    {
        public string Display { get; set; }
        public string Value { get; set; }
        public string ImageRef { get; set; }

        public override string ToString()
        {
            return Display;
        }
    }

    /// <summary>
    /// A menu command that adds a row through a TypeAdderDefinition; FieldMapping names the
    /// properties copied into the new row.
    /// </summary>
    public class TypeAdder
    {
        public string MenuTitle { get; set; }
        public string AdderDefinitionID { get; set; }
        public string FieldMapping { get; set; }
    }

    /// <summary>
    /// A toggle of a table row's menu: sets PropertyName to PropertyValue (SetText) or clears it
    /// (UnSetText).
    /// </summary>
    public class TableContextMenuItem
    {
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
        public string SetText { get; set; }
        public string UnSetText { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public bool IsSetState { get; set; }
    }
}
