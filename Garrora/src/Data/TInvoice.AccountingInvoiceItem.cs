/*
 * Builds one accounting invoice line that sums up the whole invoice for export, choosing price,
 * description, references, nominal and department codes, tax code and amounts by the type of the
 * provider passed in and by the account settings. Later steps overwrite earlier ones: the
 * company's nominal code and department give way to a single code shared by all items when the
 * settings allow it. Xero providers get totals that include carriage, and other providers get
 * totals without carriage. The public overload forwards to the overload that takes a stock record
 * list by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Garrora.Interfaces;
using Garrora.Accounting;

namespace Garrora.Data
{
	public partial class TInvoice : TBase, Garrora.Accounting.Interfaces.IAccountingInvoiceObject, Garrora.Accounting.Interfaces.IAccountingObject, Garrora.Accounting.Interfaces.INumberedAccountingObject, IHasItemsWithStockAllocation, IIsLinkable, IHasItems, IHasMaterialItems, IHasCurrency, IHasNotes, IHasCredits, IHasCompany, IHasJobSheets, IPrintable, IHasContact, IHasUserDeliveryAddress, IHasProjects, IObjectLinkDescription, IHasClassifications, IHasSalesOrders, IHasQuotes, INetworkNotifyOnDelete, IHasPurchaseOrders, IIsGenericSearchable, ISalesInvoiceOrCredit, IHasGroupedItems, IHasUserInvoiceAddress, IHasContracts, IHasCalls, IRemoteCustomerIsolation, IRemoteSiteIsolation, IHasDocuments, IHasItemNumber, IHasTemplates, ISupportsPropertyChangeNotificationsV2, ISupportsOldPCN
	{
		/// <summary>
		/// taxCodes is searched by the company's GeneralVATCode for Sage50, QuickBooks and Xero
		/// providers, so it must not be null when Company is set and one of those providers is
		/// passed.
		/// </summary>
		private Garrora.Accounting.InvoiceItem _AsAccountingInvoice_SingleItem(Garrora.Accounting.Interfaces.IAccountsProvider provider, bool appendWorkDone, List<TTaxCode> taxCodes, bool sage50PostAsProductInvoice)
		{
			Garrora.Accounting.InvoiceItem item = new Garrora.Accounting.InvoiceItem();

			// With quantity 1, the unit price equals the line's net amount.
			item.OrderQuantity = 1;

			//The Carriage is now exported as a seperate item with a different nominal code for Xero.
			if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
				item.UnitPrice = Convert.ToDouble(this.TotalNettCalculated);
			else
				item.UnitPrice = Convert.ToDouble(this.TotalNettCalculated - this.Carriage);

			item.UnitOfSale = "1";

			if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
			{
				// The job or site description is used only when the invoice has exactly one job;
				// otherwise the invoice's accounts description is used.
				if ((Jobs.Count == 1) && Settings.Accounts.SageL50.InvoiceUseJobDesc)
					item.Description = Jobs[0].Description_PlainText;
				else if ((Jobs.Count == 1) && Settings.Accounts.SageL50.InvoiceUseSiteDesc && Jobs[0].LocationAddress != null)
					item.Description = Jobs[0].LocationAddress.Description;
				else
					item.Description = this.AccountsDescription;
			}
			else
			{
				item.Description = this.AccountsDescription;
			}

			if (appendWorkDone == true && Jobs.Count == 1)
			{
				// Work done is put before the description, separated by a blank line, and only for
				// single-job invoices.
				item.Description = string.Concat(Jobs[0].ActualWorkDone_PlainText, "\r\n\r\n", item.Description);
			}

			// Text is copied after the work-done prefix, so it carries the same combined text.
			item.Text = item.Description;

			if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
			{
				// If InternalRefOption matches none of the three options, ExtOrderRef is left
				// unset.
				if (Settings.Accounts.SageL50.InternalRefOption == Settings.Accounts.SageL50.eInternalRefOption.ItemNumber)
					item.ExtOrderRef = "1";
				else if (Settings.Accounts.SageL50.InternalRefOption == Settings.Accounts.SageL50.eInternalRefOption.CustomerRef)
				{
					if (this.OrderReference == null)
						item.ExtOrderRef = "";
					else
						item.ExtOrderRef = this.OrderReference.ToString();
				}
				else if (Settings.Accounts.SageL50.InternalRefOption == Settings.Accounts.SageL50.eInternalRefOption.OurRef)
				{
					if (this.InvoiceReference == null)
						item.ExtOrderRef = "";
					else
						item.ExtOrderRef = this.InvoiceReference.ToString();
				}
			}

			if (this.Company != null)
			{
				// This company department can be replaced further down when all items share one
				// department.
				item.Department = this.Company.AccountsDepartment.ToString();

				if (provider is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
					Garrora.Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, this.Company.AccountsDepartment, item);
				else if (provider is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
					Garrora.Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider, this.Company.AccountsDepartment, item);

				item.NominalCode = this.Company.CustomerNominalCode;
				item.NominalCode_CC = this.Company.Sage200SalesCostCentre;
				item.NominalCode_Dept = this.Company.Sage200SalesDept;

				if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
				{
					item.TaxCode = this.Company.GeneralVATCode.ToString();

					// If no tax code matches, TaxCode is still set from the company, but TaxRate
					// is left at its default.
					TTaxCode taxCode = taxCodes.Find(delegate (TTaxCode o) { return o.Code == this.Company.GeneralVATCode; });

					if (taxCode != null)
						item.TaxRate = Convert.ToDouble(taxCode.TaxRate);
				}
				else if (provider is Garrora.Accounting.Providers.QuickBooks.QBAccountsProvider)
				{
					TTaxCode taxCode = taxCodes.Find(delegate (TTaxCode o) { return o.Code == this.Company.GeneralVATCode; });

					if (taxCode != null)
						item.TaxCode = taxCode.QBListID;
				}
				else if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
				{
					TTaxCode taxCode = taxCodes.Find(delegate (TTaxCode o) { return o.Code == this.Company.GeneralVATCode; });

					if (taxCode != null)
						item.TaxCode = taxCode.XeroTaxTypeSales;
				}
			}

			//If the items all have the same company nominal code take that as the invoice code.
			if (Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50 && Settings.Accounts.SageL50.UseCompanyNominal == false ||
				Settings.Accounts.Provider == Accounting.AccountsProvider.Xero && Settings.Accounts.Xero.UseCompanyNominal == false)
			{
				// Collects the distinct, non-empty item nominal codes. Items with "4000", "4000"
				// and "" give one code, so "4000" replaces the company code, while "4000" and
				// "4010" keep the company code.
				List<string> OnlyOneItemNominalCode = new List<string>();

				foreach (TInvoiceItem innerItem in this.Items)
				{
					if ((innerItem.SageNominalCode != null && innerItem.SageNominalCode != "") && OnlyOneItemNominalCode.Contains(innerItem.SageNominalCode) == false)
						OnlyOneItemNominalCode.Add(innerItem.SageNominalCode);
				}
				if (OnlyOneItemNominalCode.Count == 1)
					item.NominalCode = OnlyOneItemNominalCode[0];
			}

			//If the items all have the same department code take that as the invoice code.
			if (Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50 && Settings.Accounts.SageL50.UseCompanyDept == false ||
				Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
			{
				// Unlike the nominal codes, every item's department is counted, including zero. An
				// invoice with no items gives a count of 0 and leaves the department unchanged.
				List<int> OnlyOneItemDeptCode = new List<int>();

				foreach (TInvoiceItem innerItem in this.Items)
				{
					if (OnlyOneItemDeptCode.Contains(innerItem.AccountsDepartment) == false)
						OnlyOneItemDeptCode.Add(innerItem.AccountsDepartment);
				}
				if (OnlyOneItemDeptCode.Count == 1)
				{
					if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
						item.Department = OnlyOneItemDeptCode[0].ToString();
					else if (provider is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
						Garrora.Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, OnlyOneItemDeptCode[0], item);
					else if (provider is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
						Garrora.Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider, OnlyOneItemDeptCode[0], item);
				}
			}

			// The cast of provider is the last condition, so it runs only after the settings and
			// data version checks pass.
			if (Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50 && 
				!Settings.Accounts.SageL50.PostAsProductInvoice && 
				Accounting.Providers.Sage50.SageAccountsProvider.GetDataVersion(Settings.Accounts.SageL50.Path) >= 24 && 
				!Settings.Accounts.SageL50.DisableProjectLink &&
				((Accounting.Providers.Sage50.SageAccountsProvider)provider).ProjectModuleSupported())
			{
				// A project is set only when all items share one positive project ID. Its
				// reference comes from the first item that has a non-empty reference.
				List<int> sageProjectIds = this.Items.Select(o => o.Sage50ProjectId).Distinct().ToList();
				if (sageProjectIds.Count == 1 && sageProjectIds[0] > 0)
				{
					item.SageProjectId = sageProjectIds[0];
					if (this.Items.Exists(o => !string.IsNullOrEmpty(o.Sage50ProjectRef)))
						item.SageProjectRef = this.Items.First(o => !string.IsNullOrEmpty(o.Sage50ProjectRef)).Sage50ProjectRef;
				}
			}

			if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && sage50PostAsProductInvoice)
			{
				// The stock code depends only on whether the unit price is zero.
				if (item.UnitPrice == 0)
					item.StockCode = "M";
				else
					item.StockCode = "S3";
			}

			//The Carriage is now exported as a seperate item with a different nominal code for Xero.
			if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
			{
				// For Xero, the amounts include carriage and its tax, matching the unit price set
				// above.
				item.FullNetAmount = Convert.ToDouble(TotalNettCalculated);
				item.NetAmount = Convert.ToDouble(TotalNettCalculated);
				item.TaxAmount = Convert.ToDouble(TotalTaxCalculated);
			}
			else
			{
				// Carriage and its tax are taken out. For example, net 120, carriage 20, tax 24
				// and carriage tax 4 give net 100 and tax 20.
				item.FullNetAmount = Convert.ToDouble(TotalNettCalculated - this.Carriage);
				item.NetAmount = Convert.ToDouble(TotalNettCalculated - this.Carriage);
				item.TaxAmount = Convert.ToDouble(TotalTaxCalculated - CarriageTaxAmount);
			}

			// For a non-default currency, the foreign amounts mirror the amounts just set.
			if (this.CurrencyID != TCurrency.DefaultCurrency.ID)
			{
				item.ForeignNetAmount = item.FullNetAmount;
				item.ForeignTaxAmount = item.TaxAmount;
			}

			return item;
		}

		/// <summary>
		/// Passes a null stock record list by reference to the fuller overload, and the result of
		/// that overload is returned as is.
		/// </summary>
		public Accounting.Interfaces.IInvoice AsAccountingInvoice(Accounting.Interfaces.IAccountsProvider provider)
		{
			List<StockRecord> stockRecords = null;
			return AsAccountingInvoice(provider, ref stockRecords);
		}

    }
}
