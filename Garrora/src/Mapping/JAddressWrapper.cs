/*
 * Exposes a possibly null TAddress through values a grid can bind to. When no address is wrapped,
 * each getter returns a fixed fallback: -1 for the ID, empty text for postcode and company, the
 * text "null" for coordinates and false for routing. Text that may hold double quotes goes through
 * EscapeDoubleQuotes first.
 */
using Garrora.Data;

namespace Garrora.Mapping
{
    /// <summary>
    /// Wraps the TAddress in order to display jobs in the grid.
    /// </summary>
    public class JAddressWrapper
    {
        /// <summary>
        /// Set only by the constructor and may be null.
        /// </summary>
        private TAddress _Address { get; set; }
       
        public TAddress GetTAddress()
        {
            return _Address;
        }

        /// <summary>
        /// Returns the address Id (-1 if no address present).
        /// </summary>
        public int Id
        {
            get
            {
                if (_Address != null)
                {
                    return _Address.ID ;
                }
                else
                {
                    return -1;
                }
            }
        }
        /// <summary>
        /// Backing text for AddressOneLine. Each read overwrites it from the address whenever that
        /// line is not blank. A value given to the setter is therefore returned only while the
        /// address is missing or its line is blank.
        /// </summary>
        private string _AddressOneLine = string.Empty;
        public string AddressOneLine
        {
            get
            {
                if (_Address != null && !string.IsNullOrWhiteSpace(_Address.AddressOneLine))
                {
                    _AddressOneLine = _Address.AddressOneLine.EscapeDoubleQuotes();
                }
                return _AddressOneLine;
            }
            set
            {
                _AddressOneLine = value;
            }
        }
        public string Postcode
        {
            get
            {
                if (_Address != null)
                {
                    return _Address.Postcode;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string CompanyName
        {
            get
            {
                if (_Address != null && _Address.Company != null)
                {
                    // Falls back to FullNameSurnameFirst only when CompanyName is null, not when
                    // it is empty; a blank result becomes an empty string. Both values need
                    // Company to be non-null, even though the fallback is read from the address
                    // itself.
                    string companyName = _Address.Company.CompanyName ?? _Address.FullNameSurnameFirst;
                    if (!string.IsNullOrWhiteSpace(companyName))
                    {
                        return companyName.EscapeDoubleQuotes();
                    }
                }
                return string.Empty;
            }
        }
        public string NonExpiredLat
        {
            get
            {
                if (_Address != null)
                {
                    return _Address.NonExpiredLat();
                }
                else
                {
                    // Returns the four-letter text "null", not a null reference, the same as the
                    // longitude getter below.
                    return "null";
                }
            }
        }
        public string NonExpiredLng
        {
            get
            {
                if (_Address != null)
                {
                    return _Address.NonExpiredLng();
                }
                else
                {
                    return "null";
                }
            }
        }
        public bool UseForRouting
        {
            get
            {
                if (_Address == null)
                {
                    return false;
                }
                else
                {
                    return _Address.UseForRouting;
                }
            }
        }
      
        /// <summary>
        /// Accepts null; every getter above checks for it.
        /// </summary>
        public JAddressWrapper(TAddress address)
        {
            _Address = address;
        }
    }
}
