/*
 * Moves a saved certificate between databases as an encrypted XML file. LoadExportData reads a
 * certificate record by ID, together with its template, property map, linked company and
 * installation addresses, and referenced signatures. Save serializes the object to XML and writes
 * it encrypted through CertificateRecovery, and Load reverses that file step. ImportData then
 * recreates the addresses, the certificate record and the signatures in the current database,
 * rewriting the IDs held in the property map to the newly created ones before saving. The
 * StuffToTakeWithMe list, filled while traversing the property map, links the database-bound
 * properties to the signatures in both directions.
 */
using Garrora.Data;

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    public class CertificateExport
    {
        public string SchemaGuid { get; set; }
        public DateTime? CertificateDate { get; set; }

        /// <summary>
        /// Not written to XML; the map travels inside CertificateJson and is rebuilt from it on
        /// import.
        /// </summary>
        [XmlIgnore]
        public PropertyMap Properties { get; set; }

        public List<CertificateAddress> Addresses { get; set; } = new List<CertificateAddress>();
        public List<CertificateSignature> Signatures { get; set; } = new List<CertificateSignature>();

        /// <summary>
        /// The serialized property map as stored on the record; ImportData deserializes it into
        /// Properties.
        /// </summary>
        public string CertificateJson { get; set; }

        /// <summary>
        /// Set only by the ID constructor. XmlSerializer handles public members only, so an
        /// instance returned by Load has 0 here.
        /// </summary>
        [XmlIgnore]
        private int CertID { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances during Load.
        /// </summary>
        public CertificateExport()
        {

        }

        public CertificateExport(int CertificateID)
        {
            CertID = CertificateID;
        }

        /// <summary>
        /// Fills the export fields from the database, but only when the template JSON parses to a
        /// certificate. Any exception is swallowed, which can leave the object partly filled.
        /// </summary>
        public void LoadExportData()
        {
            try
            {
                TCertificateData certDbObject = new TCertificateData(CertID, TBase.eReadOptions.AnyButDraft);
                TVerifiedTemplate templatedb = TVerifiedTemplate.GetTemplate(certDbObject.SchemaGUID, true);

                Certificate cert = Certificate.LoadFromJSON(templatedb.SchemaDataString);

                if (cert != null)
                {
                    SchemaGuid = certDbObject.SchemaGUID;
                    CertificateDate = certDbObject.CertificateDate;
                    CertificateJson = certDbObject.CertificateJson;
                    Properties = PropertyMap.DeserializePropertyMap(certDbObject.CertificateJson);

                    // An address is captured only when a company ID is set. The template's mapping
                    // for the "CompanyID" column names the certificate property the address
                    // belongs to, and the name is null when no mapping exists.
                    if (certDbObject.CompanyID > 0)
                    {
                        var companyProperty = cert.CertificateToDatabaseProperties.Find(o => o.DBProperty == "CompanyID");
                        var addrObje = CertificateAddress.Load(certDbObject.CompanyID, certDbObject.AddressID);
                        addrObje.PropertyName = companyProperty?.CertProperty;
                        Addresses.Add(addrObje);
                    }

                    if (certDbObject.InstallationCompanyID > 0)
                    {
                        var companyProperty = cert.CertificateToDatabaseProperties.Find(o => o.DBProperty == "InstallationCompanyID");
                        var addrObje = CertificateAddress.Load(certDbObject.InstallationCompanyID, certDbObject.InstallationAddressID);
                        addrObje.PropertyName = companyProperty?.CertProperty;
                        Addresses.Add(addrObje);
                    }


                    // Each root of the map is traversed with FillSignautreNodeVisitor, which adds
                    // the database-bound properties it is given to StuffToTakeWithMe.
                    foreach (var root in Properties.PropertiesValues)
                    {
                        Properties.TraverseProperties(FillSignautreNodeVisitor, root, cert);
                    }

                    foreach (var dbProp in StuffToTakeWithMe)
                    {
                        // Only properties that point at a signature instance, found by matching
                        // TSignatureInstance's class name, are exported. The image bytes are
                        // copied, and OriginalID keeps the source instance ID so ImportData can
                        // match it back.
                        if (dbProp.GarroraID > 0 && dbProp.GarroraClassType == typeof(TSignatureInstance).Name)
                        {
                            TSignatureInstance signature = new TSignatureInstance(dbProp.GarroraID, TBase.eReadOptions.AnyButDraft);
                            CertificateSignature exportSignature = new CertificateSignature()
                            {
                                ImageData = signature?.Signature.SignatureData,
                                OriginalID = signature.ID,
                                PropertyName = dbProp.PropertyName,
                                SignatureName = signature.SignatureName
                            };

                            this.Signatures.Add(exportSignature);
                        
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The order matters. Addresses are created first so their new IDs exist, and the
        /// certificate record is added before the ID properties in the map are rewritten.
        /// Signatures are recreated after that, and only then is the map serialized and saved
        /// through Certificate.Save. If no template with SchemaGuid exists in this database, only
        /// Properties is set.
        /// </summary>
        public void ImportData()
        {
            PropertyMap importPropertyMap = PropertyMap.DeserializePropertyMap(CertificateJson);
            this.Properties = importPropertyMap;

            var templatedb = TVerifiedTemplate.GetTemplate(SchemaGuid, true);
            if (templatedb != null)
            {
                Certificate cert = Certificate.LoadFromJSON(templatedb.SchemaDataString);

                // Each Create fills CreatedCompanyID and CreatedAddressID, which the ID remapping
                // below relies on.
                foreach (var addr in Addresses)
                {
                    addr.Create();
                }

                // A missing certificate date falls back to the current time. Colour, short code
                // and description come from the local template, not from the file.
                TCertificateData certDbObject = new TCertificateData()
                {
                    SchemaGUID = SchemaGuid,
                    CertificateDate = CertificateDate ?? DateTime.Now,
                    CertificateJson = CertificateJson,
                    BaseColourHex = cert.Configuration.BaseColour,
                    ShortCode = templatedb.ShortCode,
                    Description = templatedb.Description
                };
                certDbObject.Add();

                var companyProperty = cert.CertificateToDatabaseProperties.Find(o => o.DBProperty == "CompanyID");
                var instalationCompanyProperty = cert.CertificateToDatabaseProperties.Find(o => o.DBProperty == "InstallationCompanyID");
                var addressProperty = cert.CertificateToDatabaseProperties.Find(o => o.DBProperty == "AddressID");
                var instalationAddressProperty = cert.CertificateToDatabaseProperties.Find(o => o.DBProperty == "InstallationAddressID");

                // Each of the four database columns is looked up in the template mapping to find
                // the certificate property holding that ID. The property's GarroraID, still the
                // source database's value, is replaced by the ID created for the matching address.
                // Example: an exported CompanyID of 42 whose CertificateAddress has
                // OriginalCompanyID 42 and CreatedCompanyID 7 becomes 7; with no match it becomes
                // 0.
                GarroraDBProperty cdbcompany = companyProperty == null ? null : importPropertyMap.FindDBProperty(companyProperty.CertProperty);

                if (cdbcompany != null && cdbcompany.GarroraID > 0)
                {
                    cdbcompany.GarroraID = Addresses.Find(o => o.OriginalCompanyID == cdbcompany.GarroraID)?.CreatedCompanyID ?? 0;
                }

                GarroraDBProperty cdbinstalcompany = instalationCompanyProperty == null ? null : importPropertyMap.FindDBProperty(instalationCompanyProperty.CertProperty);

                if (cdbinstalcompany != null && cdbinstalcompany.GarroraID > 0)
                {
                    cdbinstalcompany.GarroraID = Addresses.Find(o => o.OriginalCompanyID == cdbinstalcompany.GarroraID)?.CreatedCompanyID ?? 0;
                }

                GarroraDBProperty cdbaddress = addressProperty == null ? null : importPropertyMap.FindDBProperty(addressProperty.CertProperty);

                // Address IDs are matched on OriginalAddressID, which is 0 when no address was
                // exported, so only IDs above 0 are looked up.
                if (cdbaddress != null && cdbaddress.GarroraID > 0)
                {
                    cdbaddress.GarroraID = Addresses.Find(o => o.OriginalAddressID == cdbaddress.GarroraID)?.CreatedAddressID ?? 0;
                }

                GarroraDBProperty cdbinstaladdress = instalationAddressProperty == null ? null : importPropertyMap.FindDBProperty(instalationAddressProperty.CertProperty);

                if (cdbinstaladdress != null && cdbinstaladdress.GarroraID > 0)
                {
                    cdbinstaladdress.GarroraID = Addresses.Find(o => o.OriginalAddressID == cdbinstaladdress.GarroraID)?.CreatedAddressID ?? 0;
                }
                
                certDbObject.Update();

                // Collects the map's database properties so signature IDs can be rewritten in
                // place on the same objects that are serialized below.
                foreach (var root in Properties.PropertiesValues)
                {
                    Properties.TraverseProperties(FillSignautreNodeVisitor, root, cert);
                }

                foreach (var dbProp in StuffToTakeWithMe)
                {
                    if (dbProp.GarroraID > 0 && dbProp.GarroraClassType == typeof(TSignatureInstance).Name)
                    {
                        // The signature is matched by the source instance ID stored as OriginalID.
                        // A new TSignature holding the image and a TSignatureInstance pointing to
                        // it are created, and the property is repointed at the new instance.
                        // Unmatched IDs keep their source value.
                        var found = Signatures.Find(o => o.OriginalID == dbProp.GarroraID);

                        if (found != null)
                        {
                            TSignature signature = new TSignature();
                            signature.SignatureName = found.SignatureName;
                            signature.SignatureData = found.ImageData;
                            signature.Add();
                            signature.Update();

                            TSignatureInstance instance = new TSignatureInstance();
                            instance.SignatureID = signature.ID;

                            instance.Add();
                            instance.Update();

                            dbProp.GarroraID = instance.ID;
                        }
                    }
                }

                // Serialization follows the remapping so the saved map carries the new IDs.
                string exportMapString = PropertyMap.SerializeMap(Properties);
                cert.Save(Properties, certDbObject, exportMapString, SchemaGuid);
            }
        }
        
        /// <summary>
        /// Serializes this object to XML, encrypts the UTF-8 text and writes it to the file; any
        /// exception returns false instead of throwing. An existing file is truncated, so a shorter
        /// output leaves none of the old bytes behind.
        /// </summary>
        public bool Save(string filename)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(CertificateExport));
                System.IO.FileMode fileMode = System.IO.File.Exists(filename) ? System.IO.FileMode.Truncate : System.IO.FileMode.OpenOrCreate;

                using (var memorySteam = new System.IO.MemoryStream())
                {
                    xmlSerializer.Serialize(memorySteam, this);
                    var encrypted = CertificateRecovery.GetEncryptedBytes(Encoding.UTF8.GetString(memorySteam.ToArray()));
                    using (var fs = new System.IO.FileStream(filename, fileMode, System.IO.FileAccess.Write))
                    {
                        fs.Write(encrypted, 0, encrypted.Length);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the file does not exist. Decryption or XML errors propagate, unlike in
        /// Save. The cast gives null if the result is not a CertificateExport.
        /// </summary>
        public static CertificateExport Load(string filename)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(CertificateExport));
            if (System.IO.File.Exists(filename))
            {
                string decrypted = CertificateRecovery.GetDecrptedString(System.IO.File.ReadAllBytes(filename));

                using (var fs = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(decrypted)))
                {
                    return xmlSerializer.Deserialize(fs) as CertificateExport;
                }
            }
            return null;

        }
        //this is done so we can keep reference between db propertied and signatures
        [XmlIgnore]
        private List<GarroraDBProperty> StuffToTakeWithMe = new List<GarroraDBProperty>();

        /// <summary>
        /// Collects database-bound properties and ignores every other property kind. Entries
        /// accumulate across calls, because the list is not cleared here.
        /// </summary>
        private void FillSignautreNodeVisitor(GarroraProperty cp, Certificate cert)
        {
            if (cp is GarroraDBProperty)
            {
                StuffToTakeWithMe.Add(cp as GarroraDBProperty);
            }
        }
    }

    /// <summary>
    /// Portable copy of a company and one of its addresses. The Original IDs identify the rows in
    /// the exporting database, and the Created IDs are filled by Create in the importing one so
    /// ImportData can translate IDs.
    /// </summary>
    public class CertificateAddress
    {
        public string PropertyName { get; set; }
        public string CompanyName { get; set; }
        public string Description { get; set; }
        public string Add1 { get; set; }
        public string Add2 { get; set; }
        public string Add3 { get; set; }
        public string Town { get; set; }
        public string County { get; set; }
        public string Postcode { get; set; }
        public string ContactName { get; set; }
        public string ContactTel { get; set; }

        public int OriginalCompanyID { get; set; }
        public int OriginalAddressID { get; set; }

        public int CreatedCompanyID { get; set; }
        public int CreatedAddressID { get; set; }

        /// <summary>
        /// An address is created only when one was exported (OriginalAddressID above 0); otherwise
        /// CreatedAddressID stays 0. The address comes from newCompany.AddAddress and is added
        /// before the company itself.
        /// </summary>
        public void Create()
        {
            TCompany newCompany = new TCompany();
            newCompany.CompanyName = this.CompanyName;

            if (OriginalAddressID > 0)
            {
                TAddress newAddress = newCompany.AddAddress();

                newAddress.Description = this.Description;
                newAddress.Line1 = this.Add1;
                newAddress.Line2 = this.Add2;
                newAddress.Line3 = this.Add3;
                newAddress.Town = this.Town;
                newAddress.County = this.County;
                newAddress.Postcode = this.Postcode;

                newAddress.Add();
                newAddress.Update();

                CreatedAddressID = newAddress.ID;
            }

            newCompany.Add();
            newCompany.Update();

            CreatedCompanyID = newCompany.ID;


        }

        /// <summary>
        /// Either ID may be 0 or less. In that case that half is left empty and its Original ID
        /// stays 0, which Create and ImportData use to skip it.
        /// </summary>
        public static CertificateAddress Load(int companyID,int addressID)
        {
            CertificateAddress objRet = new CertificateAddress();

            if (companyID > 0)
            {
                TCompany comp = new TCompany(companyID, TBase.eReadOptions.AnyButDraft);
                objRet.CompanyName = comp.CompanyName;
                objRet.OriginalCompanyID = companyID;
            }

            if (addressID > 0)
            {
                TAddress addr = new TAddress(addressID, TBase.eReadOptions.AnyButDraft);
                objRet.Description = addr.Description;

                objRet.Add1 = addr.Line1;
                objRet.Add2 = addr.Line2;
                objRet.Add3 = addr.Line3;
                objRet.Town = addr.Town;
                objRet.County = addr.County;
                objRet.Postcode = addr.Postcode;

                objRet.OriginalAddressID = addressID;
            }

            return objRet;
        }
    }

    /// <summary>
    /// Signature image carried in the export; OriginalID is the source TSignatureInstance ID
    /// matched during import.
    /// </summary>
    public class CertificateSignature
    {
        public string PropertyName { get; set; }
        public string SignatureName { get; set; }
        public byte[] ImageData { get; set; }
        public int OriginalID { get; set; }
    }

    public class CertificateImageResource
    {
        public string Name { get; set; }
        public string InternalKey { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// Key and Value default to empty strings rather than null, while ImageRef has no default.
    /// </summary>
    public class CertificatePropertyValueContainer
    {
        public string ImageRef { get; set; }
        public string Key { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// Named group of key/value entries; the constructor creates KeyValues empty, so it is never
    /// null right after construction.
    /// </summary>
    public class CertifcatePropertyValueContainer
    {
        public string Name { get; set; }
        public List<CertificatePropertyValueContainer> KeyValues { get; set; }

        public CertifcatePropertyValueContainer()
        {
            KeyValues = new List<CertificatePropertyValueContainer>();
        }
    }
}
