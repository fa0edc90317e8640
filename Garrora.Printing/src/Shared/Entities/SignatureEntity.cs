/*
 * An image entity that always reads its data from a fixed signature property and has an index that
 * records whether it has been assigned.
 */
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Entities
{
    public class SignatureEntity : ImageEntity
    {
        [XmlIgnore]
        public override string HelpContext { get => "https://help.example/44"; }

        public bool IndexSet;
        private int _SignatureIndex;

        public int SignatureIndex
        {
            get
            {
                return _SignatureIndex;
            }
            set
            {
                if (_SignatureIndex != value)
                {
                    _SignatureIndex = value;
                }

                // IndexSet turns true on any assignment, even of the current value, so it shows
                // that the setter ran rather than that the value changed.
                if (!IndexSet)
                {
                    IndexSet = true;
                }
            }
        }

        /// <summary>
        /// Only the getter is overridden, so assigning PropertyName doesn't change what is read
        /// back.
        /// </summary>
        public override string PropertyName { get => "Signature.SignatureData"; }

        public SignatureEntity()
        {
            // The base constructor has already made the size 1 by 1, so this sets width to 2,
            // twice the height.
            Size.Width = Size.Height * 2;
        }
    }
}
