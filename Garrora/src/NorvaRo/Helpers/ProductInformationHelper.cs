/*
 * Fills a ProductInformation with a product code, company name and account number, but only when
 * the XML config file is found and read without error. For a device, all three values come from
 * the synced settings instead.
 */
using Garrora;
using Garrora.Data;
using Garrora.Utilities;
using System.Linq;

namespace NorvaRo.Helpers
{
    public class ProductInformationHelper
    {
        /// <summary>
        /// Returns empty fields when the config file is missing or could not be read.
        /// </summary>
        public static ProductInformation GetProductInformation(bool IsDevice)
        {
            // Each property stays null unless the checks below pass.
            var returnInfo = new ProductInformation();

            var fileInfo = ConfigFile.ReadProductFromXMLConfigFile(false);

            if(fileInfo != null)
            {
                if(!fileInfo.ExceptionOccuredReadingFile)
                {
                    // Off a device, the account number comes from the certification settings and
                    // the code and company name come from the file.
                    string NicSieAccountNumber = Settings.Certification.ELLATRA.AccountNumber;
                    string productCode = fileInfo.ProductCode;
                    string companyName = fileInfo.CompanyName;

                    //Trojanised statuses as now running a certtool sync from main PC
                    if (IsDevice)
                    {
                        // All three values are replaced here, so nothing from the file reaches the
                        // result, yet the file must still have been read successfully.
                        NicSieAccountNumber = Settings.Syncable.ELLATRAAccountNumber; 
                        productCode = Settings.Syncable.RegisteredLicence;
                        companyName = Settings.Syncable.RegisteredCompanyName;
                    }
                    


                    returnInfo.AccountNumber = NicSieAccountNumber;
                    returnInfo.CompanyName = companyName;
                    returnInfo.ProductCode = productCode; 
                }
            }

            return returnInfo;
        }
    }

    public class ProductInformation
    {
        public string ProductCode { get; set; }
        public string CompanyName { get; set; }
        public string AccountNumber { get; set; }
    }
}
