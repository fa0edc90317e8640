/*
 * Defines small accounting value types: an account type held as combinable bit flags that can be
 * rebuilt from a raw byte, and a six-line address with its own address-type enumeration.
 */
using System;

namespace Garrora.Accounting
{
    public class Account
    {
        [Flags]
        public enum AccountType : byte
        {
            None = 0,
            Nominal = 1,
            Bank = 2,
            Control = 4
        }

        /// <summary>
        /// Keeps only the three known bits, so 11 (bits 8, 2 and 1) becomes Nominal | Bank with bit
        /// 8 dropped, and 0 gives None.
        /// </summary>
        public static AccountType GetTypeFromByte(byte typeFlags)
        {
            AccountType type = AccountType.None;

            AddIfPresent(ref type, AccountType.Nominal, typeFlags);
            AddIfPresent(ref type, AccountType.Bank, typeFlags);
            AddIfPresent(ref type, AccountType.Control, typeFlags);

            return type;
        }
        private static void AddIfPresent(ref AccountType currentType, AccountType typeToAdd, byte typeFlags)
        {
            // A flag counts as present only when every one of its bits is set in the byte.
            if ((typeFlags & (byte)typeToAdd) == (byte)typeToAdd)
            {
                currentType = currentType | typeToAdd;
            }
        }

    }

    public class Address
    {
        public enum AddressType
        {
            Unknown = 0,
            DeliveryAddress = 1,
            ContactAddress = 2,
            RegisteredAddress = 3,
        }

        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }
        public string Line4 { get; set; }
        public string Line5 { get; set; }
        public string Line6 { get; set; }
    }

}
