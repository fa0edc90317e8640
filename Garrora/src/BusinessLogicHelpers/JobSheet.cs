/*
 * Applies tax codes to a job and its items by finding TTaxCode records whose Code matches either
 * the job company's VAT codes or the Settings.Tax defaults. ApplyCustomerTaxCodes sets the job's
 * carriage and callout tax code IDs, then walks each job item not deleted in memory and sets its
 * TaxCodeID by item type. GetTaxCodeConsideringVariousFactors does the materials lookup alone for
 * any object with a company and returns the matching ID or null.
 */
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.BusinessLogicHelpers
{
    public static class JobSheet
    {

        public static void ApplyCustomerTaxCodes(TJob j)
        {
            bool hasCompany = (j.Company != null);

            bool overrideProductVATCodes = (hasCompany && j.Company.OverrideProductVATCode);

            // The list is loaded once and every later lookup searches it in memory.
            List<TTaxCode> codes = TTaxCode.GetList();

            TTaxCode carriageVATCode = codes.Find(o => o.Code == Settings.Tax.CarriageTaxCode);
            
            if (hasCompany)
            {
                // With a company, its code replaces the settings result outright, so a company
                // code missing from the list leaves CarriageTaxCodeID unchanged instead of falling
                // back to the setting.
                carriageVATCode = codes.Find(o => o.Code == j.Company.CarriageVATCode);
            }

            if (carriageVATCode != null)
            {
                j.CarriageTaxCodeID = carriageVATCode.ID;
            }

            TTaxCode calloutVATCode = codes.Find(o => o.Code == Settings.Tax.CalloutTaxCode);
            
            if (hasCompany)
            {
                // Same rule as carriage: a company's callout code that is not found leaves
                // CalloutTaxCodeID unchanged.
                calloutVATCode = codes.Find(o => o.Code == j.Company.CalloutVATCode);
            }

            if (calloutVATCode != null)
            {
                j.CalloutTaxCodeID = calloutVATCode.ID;
            }

            TTaxCode companyLabourVATCode = null;
            TTaxCode companyMaterialsVATCode = null;
            TTaxCode companyMiscVATCode = null;

            if (hasCompany)
            {
                companyLabourVATCode = codes.Find(o => o.Code == j.Company.LabourVATCode);
                companyMaterialsVATCode = codes.Find(o => o.Code == j.Company.MaterialsVATCode);
                companyMiscVATCode = codes.Find(o => o.Code == j.Company.MiscVATCode);
            }

            TTaxCode labourVATCode = codes.Find(o => o.Code == Settings.Tax.LabourTaxCode);

            TTaxCode materialsVATCode = codes.Find(o => o.Code == Settings.Tax.MaterialsTaxCode);

            TTaxCode miscVATCode = codes.Find(o => o.Code == Settings.Tax.MiscTaxCode);


            // The condition below reads as override OR (no product AND a company), because &&
            // binds tighter than ||. With override set, every item takes the company code; without
            // a company, every item takes the settings defaults.
            foreach (TJobItem item in j.JobItems_IncludingDeleted.FindAll(x => !x.InMemoryDeleted))
            {
                // if user ticked tax the same for all products as Jobs, or product is not stocked; reset back to job rules.
                if (overrideProductVATCodes || (item.Product == null) && hasCompany)
                {
                    if (item.ItemType == eItemType.Time)
                    {
                        // The company codes can be null if their code is missing from the list,
                        // in which case the item keeps its existing tax code.
                        if (companyLabourVATCode != null)
                        {
                            item.TaxCodeID = companyLabourVATCode.ID;
                        }
                    }
                    else if (item.ItemType == eItemType.Material)
                    {
                        if (companyMaterialsVATCode != null)
                        {
                            item.TaxCodeID = companyMaterialsVATCode.ID;
                        }
                    }
                    else if (item.ItemType == eItemType.Misc)
                    {
                        if (companyMiscVATCode != null)
                        {
                            item.TaxCodeID = companyMiscVATCode.ID;
                        }
                    }
                }
                else
                {
                    // Items whose type is not Time, Material or Misc are left with their current
                    // tax code in both branches.
                    if (item.ItemType == eItemType.Time)
                    {
                        item.TaxCodeID = labourVATCode.ID;
                    }
                    else if (item.ItemType == eItemType.Material)
                    {
                        item.TaxCodeID = materialsVATCode.ID;
                    }
                    else if (item.ItemType == eItemType.Misc)
                    {
                        item.TaxCodeID = miscVATCode.ID;
                    }
                }
            }
        }
        

        /// <summary>
        /// Returns the ID of the tax code whose Code equals the company's MaterialsVATCode, or the
        /// MaterialsTaxCode setting when there is no company; null when the object is null or no
        /// code matches.
        /// </summary>
        public static int? GetTaxCodeConsideringVariousFactors(IHasCompany baseObject)
        {
            if (baseObject != null)
            {
                int taxCodeToUse = Settings.Tax.MaterialsTaxCode;

                // If the product has a Company, it should MASTER in all situations
                if (baseObject.Company != null)
                {
                    taxCodeToUse = baseObject.Company.MaterialsVATCode;
                }

                TTaxCode tc = TTaxCode.GetList().Find(o => o.Code == taxCodeToUse);

                if (tc != null)
                {
                    return tc.ID;
                }
            }

            return null;
        }
    }
}
