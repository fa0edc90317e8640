using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Garrora.CertificateBuilder.Core.Helpers;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.Data;
using Xunit;

namespace VendorService.Tests
{
    /// <summary>
    /// The vendor service's jobs through RestHelper and the callers that load here (the
    /// certificate program's own callers are WPF: their steps are followed as they take them).
    /// </summary>
    [Collection("VendorService")]
    public class VendorServiceTests
    {
        private const string CLIENT_VERSION = "1.0.0.0";
        private readonly StandIn _standIn;

        public VendorServiceTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        private static string Template(string guid, string shortCode, int groupId, string schema)
        {
            return "{\"SchemaGUID\":\"" + guid + "\",\"ShortCode\":\"" + shortCode + "\",\"Description\":\"" + shortCode + " certificate\",\"SchemaVersion\":3,"
                + "\"TemplateType\":0,\"CategoryID\":\"ELEC\",\"Published\":true,\"GroupID\":" + groupId + ",\"SchemaDataString\":\"" + schema + "\"}";
        }

        [Fact]
        public void PublishedTemplatesAreFetchedAndSavedAsVerifiedTemplatesByTheFirstRunSync()
        {
            Assert.True(_standIn.Database.Created == Core.Db.Errors.NoErrors, _standIn.Database.Created + ": " + Garrora.Db.ErrorMessage);
            _standIn.Publish("packs.json", "[{\"PackGuid\":\"PACK-ELEC\",\"PackTitle\":\"Electrical\",\"BaseColourHex\":\"#1E90FF\",\"GroupID\":4}]");
            _standIn.Publish("templates/eic.json", Template("EIC-GUID", "EIC", 4, "{\\\"Sections\\\":[\\\"Installation\\\"]}"));
            _standIn.Publish("templates/mw.json", Template("MW-GUID", "MW", 0, "{\\\"Sections\\\":[\\\"Minor works\\\"]}"));
            _standIn.Publish("templates/gas.json", Template("GAS-GUID", "GAS", 9, "{}"));
            _standIn.Publish("categories.json", "{\"Categories\":[{\"CategoryID\":\"ELEC\",\"Description\":\"Electrical\"}]}");

            // CertificateServices.SyncroniseVerifiedTemplateList_Generic, on a database with none.
            RestHelper helper = RestHelper.GetInstance(false);
            foreach (CertificatePack p in helper.GetCertificatePacks("activation code"))
            {
                if (TVerifiedTemplatePack.Get(p.PackGuid) == null)
                {
                    TVerifiedTemplatePack n = new TVerifiedTemplatePack { PackGuid = p.PackGuid, Client_Title = p.PackTitle, BaseColourHex = p.BaseColourHex, CertificateGroupID = p.GroupID, IsEnabled = true };
                    n.Add(false);
                    n.Update();
                }
            }
            List<VerifiedSchema> allCerts = new List<VerifiedSchema>();
            foreach (TVerifiedTemplatePack pack in TVerifiedTemplatePack.GetList(false))
            {
                foreach (VerifiedSchema vs in helper.GetInstalledCertificateSchemas(TVerifiedTemplate.eTemplateType.All, false, true, pack, CLIENT_VERSION))
                {
                    vs.PackGuid = vs.GroupID > 0 ? pack.PackGuid : "";
                    if (allCerts.Find(o => o.SchemaGUID == vs.SchemaGUID) == null)
                    {
                        allCerts.Add(vs);
                    }
                }
            }
            CategorySchema cats = helper.GetCategories();
            foreach (VerifiedSchema template in allCerts)
            {
                VerifiedSchema templateschema = helper.GetSingleCert(template.SchemaGUID, CLIENT_VERSION, false);
                TVerifiedTemplate temp = new TVerifiedTemplate
                {
                    Description = template.Description,
                    ShortCode = template.ShortCode,
                    SchemaGUID = template.SchemaGUID,
                    TemplateType = template.TemplateType,
                    SchemaVersion = template.SchemaVersion,
                    CategoryID = template.CategoryID,
                    Published = template.Published,
                    BaseColourHex = template.BaseColourHex,
                    PackGuid = template.PackGuid
                };
                temp.SchemaData = Encoding.UTF8.GetBytes(templateschema.SchemaDataString);
                temp.Add(false);
                temp.Update();
            }
            CategorySchema.UpdateDatabase(cats);

            List<TVerifiedTemplate> saved = TVerifiedTemplate.GetList(-1, false, true);
            Assert.Equal(new[] { "EIC", "MW" }, saved.Select(t => t.ShortCode).OrderBy(s => s));
            TVerifiedTemplate eic = TVerifiedTemplate.GetTemplate("EIC-GUID");
            Assert.Equal("{\"Sections\":[\"Installation\"]}", eic.SchemaDataString);
            Assert.Equal(3, eic.SchemaVersion);
            Assert.Equal("PACK-ELEC", eic.PackGuid);
            Assert.Equal("", TVerifiedTemplate.GetTemplate("MW-GUID").PackGuid);
            Assert.Contains(TVerifiedTemplateCategory.GetList(), c => c.CategoryID == "ELEC" && c.Description == "Electrical");
        }

        /// <summary>
        /// NumberManager.ApplyNumber in cloud number mode: the next number, kept on the
        /// certificate with its hash, then the receipt.
        /// </summary>
        private static void ApplyNumber(TCertificateData certificate)
        {
            RestHelper restHelper = RestHelper.GetInstance();
            CertificateNumberResponse result = restHelper.RequestNextNumber(new CertificateNumberRequest
            {
                AccountNumber = "ACC-77",
                CertificateSyncGUID = certificate.SyncGUID,
                CompanyName = "Sparks Ltd",
                ProductCode = "PRODUCT",
                ItemCode = certificate.ShortCode,
                SchemaGUID = certificate.SchemaGUID
            });
            Assert.Equal(CertificateNumberResponse.eResponseStatus.Success, result.Status);
            certificate.ServerCertificateNumber = result.CertificateNumber;
            certificate.ServerCertificateID = result.ServerID;
            certificate.CertificateDataHash = ServerCertificateNumber.GenerateClientHash(certificate);
            Assert.True(restHelper.SendRequestNextNumberReceipt(new CertificateNumberReceiptRequest
            {
                ClientHash = certificate.CertificateDataHash,
                ServerID = result.ServerID,
                AccountNumber = "ACC-77",
                CompanyName = "Sparks Ltd",
                ProductCode = "PRODUCT"
            }));
        }

        /// <summary>
        /// The check CertificateBaseWindow makes before a certificate with a cloud number is
        /// completed.
        /// </summary>
        private static CertificateValidationResponse.eState? Validate(TCertificateData certificate)
        {
            return RestHelper.GetInstance(false).ValidateServerCertificateNumber(new CertificateValidationRequest
            {
                AccountNumber = "ACC-77",
                CompanyName = "Sparks Ltd",
                ProductCode = "PRODUCT",
                CertificateNumber = certificate.ServerCertificateNumber,
                ServerId = certificate.ServerCertificateID,
                ClientDataHash = ServerCertificateNumber.GenerateClientHash(certificate)
            })?.State;
        }

        [Fact]
        public void TwoCertificatesGetConsecutiveNumbersAndARemovedNumberIsInvalid()
        {
            _standIn.Publish("orders.json", "[{\"ID\":31,\"AccountNumber\":\"ACC-77\",\"ItemCode\":\"EIC\",\"StartNumber\":5000,\"EndNumber\":5099,\"OrderStatus\":3},"
                + "{\"ID\":32,\"AccountNumber\":\"ACC-77\",\"ItemCode\":\"MW\",\"StartNumber\":7000,\"EndNumber\":7099,\"OrderStatus\":3}]");
            TCertificateData first = new TCertificateData { ShortCode = "EIC", SchemaGUID = "EIC-GUID", SyncGUID = Guid.NewGuid().ToString() };
            TCertificateData second = new TCertificateData { ShortCode = "EIC", SchemaGUID = "EIC-GUID", SyncGUID = Guid.NewGuid().ToString() };

            ApplyNumber(first);
            ApplyNumber(second);

            Assert.Equal(5000, first.ServerCertificateNumber);
            Assert.Equal(5001, second.ServerCertificateNumber);
            Assert.Equal(CertificateValidationResponse.eState.IsValid, Validate(first));

            // NumberManager.RemoveNumber
            CertificateNumberRemovalResponse removed = RestHelper.GetInstance().RemoveCertificateNumber(new CertificateNumberRemovalRequest
            {
                AccountNumber = "ACC-77",
                CertificateSyncGUID = first.SyncGUID,
                CompanyName = "Sparks Ltd",
                ProductCode = "PRODUCT",
                ServerID = first.ServerCertificateID,
                CertificateHash = first.CertificateDataHash
            });
            Assert.Equal(CertificateNumberRemovalResponse.eResponseStatus.RemovedSuccess, removed.Status);
            Assert.Equal(CertificateValidationResponse.eState.IsInvalid, Validate(first));
            Assert.Equal(CertificateValidationResponse.eState.IsValid, Validate(second));
        }

        [Fact]
        public void TheShareAServerPublishesUnderAPinIsFoundByAClientWithThatPin()
        {
            // The server's setup: its program data folder named in c4Install.ini, then the share
            // published (SetupWizardModel.RegisterServerData from the ServerNetBroadcast page).
            string programData = Path.Combine(_standIn.Folder, "ProgramData");
            try
            {
                Assert.True(SetupHelper.SetConfigXML(programData).OK);
                string pin = "";
                bool published = false;
                PinCodeSetupHelper.RegisterServerData(ref pin, () => published = true, null, SetupHelper.GetShare());

                Assert.True(published);
                Assert.Equal(PinCodeSetupHelper.PIN_LENGTH, pin.Length);
                // The client page looks the PIN up as the user types it.
                Assert.Equal(programData, PinCodeSetupHelper.GetServerData(" " + pin.ToLower() + " "));
            }
            finally
            {
                // The other tests' database stays configured as it was (no c4Install.ini).
                File.Delete(Core.CoreSettings.System.INIFileName);
                Core.CoreSettings.System.ReadLocalStorage();
            }
        }

        [Fact]
        public void ARegistrationIsRefused()
        {
            RegistationResult result = RestHelper.GetInstance(false).CreateRegistration(new RegistrationDetails
            {
                NICNumber = "ACC-77",
                CompanyName = "Sparks Ltd",
                DesktopLicences = 1,
                TabletLicences = 1
            });

            Assert.NotEqual(eRegistrationResult.Success, result.RegistrationResult);
            Assert.Null(result.DesktopLicenceCode);
        }
    }
}
