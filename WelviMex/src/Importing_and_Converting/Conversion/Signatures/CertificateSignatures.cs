/*
 * Loads old signatures from the source database and converts them into TSignature records.
 * convertToGarroraSignature looks for an earlier conversion first in the in-memory lookup under
 * "Cert_Signatures->Signatures", then in persisted TDataConversionLookup rows. Only when both miss
 * does it create a new TSignature from the old image data. A newly created signature is recorded
 * in both places, so later calls for the same old ID reuse it.
 */
using Garrora.Data;
using WelviMex.DataConversion;
using WelviMex.Importing_and_Converting.Conversion.Certificates;
using Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace WelviMex.Importing_and_Converting.Conversion.Signatures
{
    public class CertificateSignatures
    {
        public int ID { get; set; }
        public String Name { get; set; }
        public String ImageData { get; set; }

        /// <summary>
        /// Opens and disposes its own connection. Returns null when no row matches or when anything
        /// inside the try fails. That includes a null connection for a source type other than
        /// Access or SQL, which makes CreateCommand throw.
        /// </summary>
        public static CertificateSignatures GetOldSignatureData(int sigID, string name,  Garrora.Data.IConnectionSpec source)
        {
            CertificateSignatures sig = null;
            string query = string.Format("Select * From Signatures where ID = {0}", sigID);
            using (DbConnection connection = SignatureHelper.SetUpConnection(source))
            {
                try
                {
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        command.CommandType = CommandType.Text;
                        // Opening after the command exists is fine, because only ExecuteReader
                        // needs the open connection.
                        connection.Open();
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            // If several rows matched, the last one read would win.
                            while (reader.Read())
                            {

                                sig = new CertificateSignatures();
                                // A non-empty name argument overrides the stored Name; a null or
                                // empty argument falls back to the column.
                                if(string.IsNullOrEmpty(name))
                                {
                                    sig.Name = reader["Name"].ToString();
                                }
                                else
                                {
                                    sig.Name = name;
                                }
                                sig.ImageData = reader["ImageData"].ToString();
                                sig.ID = reader["ID"] as int? ?? default(int);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
            return sig;
        }

        public static TSignature convertToGarroraSignature(Dictionary<string, Dictionary<int, Garrora.Data.IDGroupingItemBase>> conversionLookupDictionary, CertificateSignatures oldSig)
        {
            TSignature tsig = null;
            Dictionary<int, Garrora.Data.IDGroupingItemBase> d = null;
            Garrora.Data.IDGroupingItemBase item = null;
            // Both the map and this old ID must be present, and an item with ID 0 or less is
            // ignored.
            if (conversionLookupDictionary.TryGetValue(string.Format("{0}->{1}", "Cert_Signatures", "Signatures"), out d) && d.TryGetValue(oldSig.ID, out item))
            {
                    if (item.ID > 0)
                    {
                        tsig = new TSignature(item.ID, Garrora.Data.TBase.eReadOptions.Archived);
                    }
            }
            // The database lookup runs whenever the in-memory map did not yield a signature,
            // including when the map exists but lacks this ID.
            if (tsig == null)
            {
                    foreach (TDataConversionLookup l in TBase.GetList<TDataConversionLookup>($"Select * From {TDataConversionLookup.DatabaseTableName} Where OldTable = 'Signature' and v4Table = '{TSignature.DatabaseTableName}' and OldID = {oldSig.ID}"))
                    {
                        // Later matching rows replace the signature loaded from earlier ones.
                        if (l.OldID == oldSig.ID)
                        {
                            try
                            {
                                tsig = new TSignature(l.v4ID, Garrora.Data.TBase.eReadOptions.Archived);
                            }
                            catch (RecordNotFoundException r)
                            {
                            }
                        }
                    }
            }
            if (tsig == null)
            {
                tsig = new TSignature
                {
                    PreviouslyAllocatedID = oldSig.ID,
                    SignatureName = oldSig.Name,
                    IsFromRemote = false,
                };
                // ImageData must be non-null here; rows loaded by GetOldSignatureData meet this
                // because it fills the field with ToString.
                byte[] signatureBytes = SignaturesConversion.ToGarroraSignatureData(
                        SignaturesConversion.ASCIIEncrypt(oldSig.ImageData.ToString(), "<SIGNATURE_KEY>"));
                tsig.SignatureData = signatureBytes;
                tsig.Add();
                tsig.Update();


                var newItem = new Garrora.Data.IDGroupingItemBase()
                {
                    ID = tsig.ID,
                    Grouping = tsig.Grouping
                };
                // Creates the inner map on first use, so the next call for this old ID hits the
                // in-memory lookup at the top.
                if (!conversionLookupDictionary.TryGetValue(string.Format("{0}->{1}", "Cert_Signatures", "Signatures"), out d))
                {
                    conversionLookupDictionary[string.Format("{0}->{1}", "Cert_Signatures", "Signatures")] = new Dictionary<int, IDGroupingItemBase>();
                    d = conversionLookupDictionary[string.Format("{0}->{1}", "Cert_Signatures", "Signatures")];
                }
                if (d != null)
                {
                    // Indexer assignment replaces an existing entry for this old ID instead of
                    // throwing.
                    d[oldSig.ID] = newItem;
                }
                
                // OldTable is stored as "Signature", the value the database lookup above filters
                // on.
                Garrora.Data.TDataConversionLookup.Add(oldSig.ID, "Signature", tsig.ID, TSignature.DatabaseTableName);
            }
            return tsig;
        }
    }
}
