/*
 * Builds and stores, for each converted address, the serialized list of its telephone, fax and
 * email contact items. UpdateAddressSerilization walks the "ClientMain->Address" lookup and finds
 * the matching entries in the Telephone, Fax and Email lookups by the same old ID. It writes one
 * string to Address.ContactItemDisplaySerialization. A missing item is replaced by the
 * GlobalSetting ID for that item type, fetched by GetGlobalSettingsID, and SterilizeContactItem
 * formats each piece.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows;

namespace WelviMex.DataConversion
{
    public class ContactItemDisplayHelper
    {
        /// <summary>
        /// Returns the id of the non-archived, non-deleted CONTACTITEMTYPE global setting whose key
        /// is the enum name, such as Telephone. If several rows match, the last one read wins; if
        /// none match, or the id column is not an int, 0 is returned. Any exception is shown in a
        /// message box and swallowed, returning the value reached so far.
        /// </summary>
        public static int GetGlobalSettingsID(eContactItemTypes field, DbConnection DestinationConnection)
        {
            int result = 0;
            try
            {
                DbCommand destinationConnection = DestinationConnection.CreateCommand();
                using (destinationConnection)
                {
                    destinationConnection.CommandText = "select id from[GlobalSetting] where[section] = 'CONTACTITEMTYPE' and[key] = @key and Archived = 0 and Deleted = 0";
                    destinationConnection.CommandType = System.Data.CommandType.Text;
                    DbParameter keyParameter = destinationConnection.CreateParameter();
                    keyParameter.ParameterName = "@key";
                    keyParameter.Value = field.ToString();
                    destinationConnection.Parameters.Add(keyParameter);
                    DbDataReader dataReader = destinationConnection.ExecuteReader();
                    try
                    {
                        while (dataReader.Read())
                        {
                            result = (dataReader[0] as int?).GetValueOrDefault();
                        }
                    }
                    finally
                    {
                        dataReader.Close();
                        dataReader.Dispose();
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
            return result;
        }

        /// <summary>
        /// Formats one item as "contactItemId,globalSettingsId|"; for example, (12, 0) gives
        /// "12,0|" and (0, 4) gives "0,4|". Pieces are joined with nothing beyond the trailing bar.
        /// </summary>
        public static string SterilizeContactItem(int contactItemId, int globalSettingsId)
        {
            string returnString = $"{contactItemId},{globalSettingsId}|";

            return returnString;
        }

        /// <summary>
        /// Must run after the address conversion has registered "ClientMain-&gt;Address", because
        /// the indexer throws KeyNotFoundException otherwise. The Telephone, Fax and Email lookups
        /// are optional, and a missing one just counts as no item.
        /// </summary>
        public static void UpdateAddressSerilization(Dictionary<string, Dictionary<int, IDGroupingItemBase>> conversionLookupDictionary, DbConnection destinationConnection)
        {
            foreach (var pair in conversionLookupDictionary["ClientMain->Address"])
            {
                // The key is the old ClientMain ID, the same key the contact item lookups use; the
                // new address ID is pair.Value.ID.
                int addressId = pair.Key;
                IDGroupingItemBase telId = null;
                IDGroupingItemBase faxId = null;
                IDGroupingItemBase emailId = null;

                if (conversionLookupDictionary.ContainsKey("ClientMain->Telephone") && conversionLookupDictionary["ClientMain->Telephone"].ContainsKey(addressId))
                {
                    telId = conversionLookupDictionary["ClientMain->Telephone"][addressId];
                }

                if (conversionLookupDictionary.ContainsKey("ClientMain->Fax") && conversionLookupDictionary["ClientMain->Fax"].ContainsKey(addressId))
                {
                    faxId = conversionLookupDictionary["ClientMain->Fax"][addressId];
                }

                if (conversionLookupDictionary.ContainsKey("ClientMain->Email") && conversionLookupDictionary["ClientMain->Email"].ContainsKey(addressId))
                {
                    emailId = conversionLookupDictionary["ClientMain->Email"][addressId];
                }

                string serialization = "";

                // The order is fixed as telephone, fax, email. For example, telephone item 12, no
                // fax, email item 15 and a Fax setting id of 4 give "12,0|0,4|15,0|". The global
                // setting is queried again for each address that lacks that item.
                if (telId != null)
                {
                    serialization += SterilizeContactItem(telId.ID, 0);
                }
                else
                {
                    serialization += SterilizeContactItem(0, GetGlobalSettingsID(eContactItemTypes.Telephone, destinationConnection));
                }

                if (faxId != null)
                {
                    serialization += SterilizeContactItem(faxId.ID, 0);
                }
                else
                {
                    serialization += SterilizeContactItem(0, GetGlobalSettingsID(eContactItemTypes.Fax, destinationConnection));
                }

                if (emailId != null)
                {
                    serialization += SterilizeContactItem(emailId.ID, 0);
                }
                else
                {
                    serialization += SterilizeContactItem(0, GetGlobalSettingsID(eContactItemTypes.Email, destinationConnection));
                }

                if (!string.IsNullOrEmpty(serialization))
                {
                    try
                    {
                        DbCommand cmd = destinationConnection.CreateCommand();
                        using (cmd)
                        {
                            // Updates the row by the new address ID, not by the old key used for
                            // the lookups.
                            cmd.CommandText = "Update Address set ContactItemDisplaySerialization = @ContactItemDisplaySerialization where ID = @ID";
                            cmd.CommandType = System.Data.CommandType.Text;

                            DbParameter serializationParameter = cmd.CreateParameter();
                            serializationParameter.ParameterName = "@ContactItemDisplaySerialization";
                            serializationParameter.Value = serialization;
                            cmd.Parameters.Add(serializationParameter);

                            DbParameter idParameter = cmd.CreateParameter();
                            idParameter.ParameterName = "@ID";
                            idParameter.Value = pair.Value.ID;
                            cmd.Parameters.Add(idParameter);

                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failed update is shown and the loop moves on, so the other addresses
                        // are still updated.
                        MessageBox.Show(exception.Message);
                    }
                }
            }

        }
    }
}
