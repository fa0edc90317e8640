/*
 * Marks model properties with how a remote field list shows them and which flavours and privileges
 * they need. FlavourManager separately tracks which flavours allow edit and delete. The attribute
 * stores its settings from the constructor, turning null flavour and privilege arrays into empty
 * ones. HasFlavour then answers, per eMinorFlavour, whether the field is offered. FlavourManager
 * holds one list set at construction and another set through SetAlternativeEditFlavours, and tests
 * membership in each.
 */
using Core;
using System;
using System.ComponentModel;
using System.Linq;

namespace Garrora.Remote
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class RemoteFieldListDefinitionAttribute : Attribute
    {
        //eMinorFlavour[] to be shown in given flavour(s),
        //excludeTheseFlavours toggles whether to show eMinorFlavour[] or everything but the eMinorFlavour[]; we don't want a user to be able to select Fields not supported by their flavour (i.e. A Job Date wouldn't show in JLC) 
        private eMinorFlavour[] _ViewFlavours;

        private bool _ExcludeTheseFlavours { get; set; } // i.e 'Hide this field from Flavour x'

        public string Description { get; set; }
        public string Format { get; set; }
        /// <summary>
        /// True when no flavours were given. The constructor replaces a null array with an empty
        /// one, so this never reads null.
        /// </summary>
        public bool IsFlavourless { get { return _ViewFlavours.Length == 0; } }

        private TConst.ePriv[] _RequiredPrivs;
        public TConst.ePriv[] RequiredPrivs { get { return _RequiredPrivs; } }
        public bool IsPrivless { get { return _RequiredPrivs.Length == 0; } }

        public RemoteFieldListSpecialDataType SpecialDataType { get; private set; }

        public int? DisplayOrder { get; set; }
        public bool Abbreviate { get; set; }
        public bool HideHeader { get; set; }

        public RemoteFieldListDefinitionAttribute( string name, string format = "", RemoteFieldListSpecialDataType specialDataType = RemoteFieldListSpecialDataType.NONE,
            int displayOrder = -1, bool abbreviate = false, bool excludeTheseFlavours = false, eMinorFlavour[] viewFlavours = null, TConst.ePriv[] requiredPrivs = null, bool hideHeader = false)
        {
            this.Description = name;
            this.Format = format;
            this.SpecialDataType = specialDataType;
            this._ViewFlavours = viewFlavours == null ? new eMinorFlavour[] { } : viewFlavours;
            this._ExcludeTheseFlavours = excludeTheseFlavours;
            this._RequiredPrivs = requiredPrivs == null ? new TConst.ePriv[] { } : requiredPrivs;
            // A displayOrder of -1 becomes a null DisplayOrder; any other value, for example 3, is
            // kept as is.
            this.DisplayOrder = displayOrder == -1 ? null : (int?)displayOrder;
            this.Abbreviate = abbreviate;
            this.HideHeader = hideHeader;

        }

        public bool HasFlavour(eMinorFlavour testFlavour)
        {
            if (_ViewFlavours == null)
            {
                // Handle null (don't use flavours)
                return _ExcludeTheseFlavours ? true : false;
            }

            bool hasFlavour = _ViewFlavours.Contains(testFlavour);

            // With viewFlavours {Remote1} and excluding off, Remote1 gives true and Communicator
            // false; excluding reverses both. An empty list gives false for every flavour when
            // excluding is off, and true for every flavour when it is on.
            return _ExcludeTheseFlavours ? !hasFlavour : hasFlavour;
        }

    }



    public class FlavourManager
    {
        private eMinorFlavour[] _EditDeleteFlavours;
        private eMinorFlavour[] _AlternativeEditFlavours;

        /// <summary>
        /// True when the constructor received no edit/delete flavours.
        /// </summary>
        public bool IsFlavourlessForEditDelete { get { return _EditDeleteFlavours.Length == 0; } }

        public bool IncludeTheseForEditDelete { get; private set; }

        /// <summary>
        /// includeTheseFlavours is only stored and exposed as IncludeTheseForEditDelete;
        /// HasFlavourForEditDelete does not read it.
        /// </summary>
        public FlavourManager(bool includeTheseFlavours = false, params eMinorFlavour[] editDeleteFlavours)
        {
            _EditDeleteFlavours = editDeleteFlavours;
            IncludeTheseForEditDelete = includeTheseFlavours;
        }

        public void SetAlternativeEditFlavours(params eMinorFlavour[] editDeleteFlavours)
        {
            _AlternativeEditFlavours = editDeleteFlavours;
        }

        public bool HasFlavourForEditDelete(eMinorFlavour testFlavour)
        {
            if (_EditDeleteFlavours == null)
            {
                return false;
            }

            return _EditDeleteFlavours.Contains(testFlavour);
        }
        /// <summary>
        /// The alternative list stays null until SetAlternativeEditFlavours is called, so before
        /// that every flavour gives false.
        /// </summary>
        public bool HasFlavourForAlternativeEditDelete(eMinorFlavour testFlavour)
        {
            if (_AlternativeEditFlavours == null)
            {
                return false;
            }

            return _AlternativeEditFlavours.Contains(testFlavour);
        }
    }
}
