/*
 * Builds purchase orders or purchase invoices from items that carry products (job, invoice, sales
 * order, project or quote items), and can also build a job from a purchase order.
 * InitCreatePOPIList runs first and wraps each item in a ProductContainer with a starting
 * supplier, cost price, purchase quantity and Include flag. ProcessPOPICreation then takes that
 * list and groups the included containers by supplier. For each supplier it calls LinkSupplierToPO
 * or LinkSupplierToPI once, either creating a new document or adding to the one the container
 * already has. Those methods fill in the header, pass every candidate container to AddItemToPO or
 * AddItemToPI, link the document to its source through TLinker and call Update last; JobFromPO
 * runs separately in the other direction.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Garrora.Interfaces;
using static Garrora.Data.TLinker;

namespace Garrora.ThingCreator
{
    /// <summary>
    /// Has only static methods and no fields, so every call works only on the arguments and
    /// settings it reads at that moment.
    /// </summary>
    public class PO : CreatorBase
    {
        #region PO creators

        /// <summary>
        /// Returns true whenever it finishes; anything that fails surfaces as an exception from the
        /// calls it makes. Each branch runs two passes: new documents for suppliers whose included
        /// containers have none yet, then additions for containers that already have one. Example:
        /// A and B for supplier 1 have no PO, and C for supplier 2 has PO X; this gives one new PO
        /// holding A and B, and one call that adds C to X.
        /// </summary>
        public static bool ProcessPOPICreation(TJob Job, TInvoice Invoice, TSalesOrder SalesOrder, TProject Project, TQuote Quote, ePOPICreateMode mode, List<ProductContainer> productContainerList)
        {		
		    if (mode == ePOPICreateMode.Create)
		    {
			    // Read once and passed to every link call, where the carriage and material tax
			    // codes are matched against each entry's Code.
			    List<TTaxCode> taxCodes = TTaxCode.GetList();			
			    // Suppliers that need a brand new PO. Uniqueness is tested by supplier ID against
			    // each container's SupplierCompanyID, so a supplier is listed at most once however
			    // many containers name it.
			    List<TCompany> suppliers = new List<TCompany>();
			    foreach (ProductContainer productContainer in productContainerList)
			    {
				    if (productContainer.Include)
				    {
					    if (productContainer.Supplier != null)
					    {
						    // The PO check comes after the duplicate check, so a supplier whose
						    // first containers already have a PO is still added by a later
						    // container without one.
						    if (suppliers.Find(o => o.ID == productContainer.SupplierCompanyID) == null)	
						    {
							    if (productContainer.PO == null)
							    {
								    suppliers.Add(productContainer.Supplier);
							    }
						    }
					    }
				    }
			    }
			
				
			    #region Do new po's
			    foreach (TCompany supplier in suppliers)
			    {	
				    LinkSupplierToPO(productContainerList, Job, Invoice, SalesOrder, Project, Quote, supplier, taxCodes);
			    }
			    #endregion
				#region Do additions to existing PO's
				// Lets each supplier's existing PO be extended only once; the PO passed is the one
				// on the first included container met for that supplier.
				List<TCompany> existingPOsSuppliers = new List<TCompany>();
				foreach (ProductContainer productContainer in productContainerList)
				{
					if (productContainer.Include)
					{
						if (productContainer.Supplier != null)
						{
							if (productContainer.PO != null)
							{	
								if (existingPOsSuppliers.Find(o => o.ID == productContainer.SupplierCompanyID) == null)
								{
									existingPOsSuppliers.Add(productContainer.Supplier);
									// Passing the container's PO makes LinkSupplierToPO reuse that
									// document. Later containers for this supplier are skipped
									// here and are picked up inside that call instead, which takes
									// every container that has a PO and keeps those of this
									// supplier.
									LinkSupplierToPO(productContainerList, Job, Invoice, SalesOrder, Project, Quote, productContainer.Supplier, taxCodes, productContainer.PO);									
								}
							}
						}
					}
				}
				#endregion
				return true;
            }
            else
            {
			    //mode is pi
		        List<TTaxCode> taxCodes = TTaxCode.GetList();
		        // Same grouping as the PO branch, but keyed on each container's PI. Only the job
		        // is passed on, because the PI methods take no invoice, sales order, project or
		        // quote.
		        List<TCompany> suppliers = new List<TCompany>();
		        foreach (ProductContainer productContainer in productContainerList)
		        {
			        if (productContainer.Include)
			        {
				        if (productContainer.Supplier != null)
				        {
					        if (suppliers.Find(o => o.ID == productContainer.SupplierCompanyID) == null)
					        {
						        if (productContainer.PI == null)
						        {
							        suppliers.Add(productContainer.Supplier);
						        }
					        }
				        }
			        }
		        }
                #region Do new pi's
                foreach (TCompany supplier in suppliers)
		        {
			        LinkSupplierToPI(productContainerList, Job, supplier, taxCodes);
		        }
                #endregion
                #region Do additions to existing pi's
                // Second pass for containers that already have a PI: one LinkSupplierToPI call per
                // supplier, using the first PI met for that supplier.
                List<TCompany> existingPIsSuppliers = new List<TCompany>();
                foreach (ProductContainer productContainer in productContainerList)
                {
                    if (productContainer.Include)
                    {
                        if (productContainer.Supplier != null)
                        {
                            if (productContainer.PI != null)
                            {
                                if (existingPIsSuppliers.Find(o => o.ID == productContainer.SupplierCompanyID) == null)
                                {
                                    existingPIsSuppliers.Add(productContainer.Supplier);
                                    LinkSupplierToPI(productContainerList, Job, productContainer.Supplier, taxCodes, productContainer.PI);
                                }
                            }
                        }
                    }
                }
                #endregion
                return true;
	        }
        }

        /// <summary>
        /// Returns one container per item, in input order, holding the defaults that
        /// ProcessPOPICreation later acts on. Each item is cast to TBase for its container, and the
        /// given delegate is stored on every container as OnSupplierIDChanged.
        /// </summary>
        public static List<ProductContainer> InitCreatePOPIList(List<IHasProduct> itemsWithProducts, ePOPICreateMode mode, ProductContainer.SupplierIDChangedDelegate SupplierIDChanged)
        {	        

	        List<ProductContainer> productContainerList = new List<ProductContainer>();
	        foreach (IHasProduct item in itemsWithProducts)
	        {
		        ProductContainer productContainer;

		        // An item without a product is wrapped by its part reference, taking a supplier ID
		        // from the item when it implements IItemHasSupplier. An item with a product is
		        // passed as itself.
		        if (item.Product == null)
		        {
                    int? supplierID = null;
                    if (item is IItemHasSupplier) 
                        supplierID = ((IItemHasSupplier)item).SupplierID;
                    productContainer = new ProductContainer((TBase)item, item.PartRef, item.Quantity, item.UnitOfSale, mode, supplierID);
		        }
		        else
		        {
                    productContainer = new ProductContainer((TBase)item, item, item.Quantity, item.UnitOfSale, mode);
		        }

		        // For a material item with a parent, the parent is read as IHasMaterialItems, and
		        // its currency ID, if it has a currency, becomes PreviousCurrencyID.
		        if ((item is IMaterialItem) && ((IMaterialItem)item).ParentObject != null)
		        {
			        IHasMaterialItems parentObject = (IHasMaterialItems)((IMaterialItem)item).ParentObject;
			        if (parentObject != null && parentObject.Currency != null)
				        productContainer.PreviousCurrencyID = parentObject.Currency.ID;
		        }

		        // set initial pll
		        if (item.Product != null)
		        {
			        // A product with exactly one location uses it. With several, the configured
			        // default location is used only if the product has it. With none,
			        // CurrentInfoPLLID keeps whatever the container set.
			        if (item.Product.Locations.Count == 1)
			        {
				        productContainer.CurrentInfoPLLID = item.Product.Locations[0].ID;
			        }
			        else if (item.Product.Locations.Count > 1)
			        {
                        TProductLocation location = item.Product.Locations.Find(o => o.ID == Settings.Products.Defaults.ProductLocationID);
                        if (location != null)
                            productContainer.CurrentInfoPLLID = location.ID;
			        }
		        }

                // An item that already has linked PO items starts with Include false, so
                // ProcessPOPICreation skips it unless Include is later set to true.
                if (item is IHasLinkedPOItems)
                {
                    productContainer.Include = ((IHasLinkedPOItems)item).POItems.Count <= 0;
                }

		        // find product supplier cost price
                bool addedCostPrice = false;

                // When the container has no Supplier object, the cost comes from the product's
                // supplier record whose SupplierID matches SupplierCompanyID, if its stored cost
                // is above zero. When the container has a Supplier, nothing is copied here and the
                // fallback below is skipped.
                if (productContainer.Supplier == null)
                {
                    if (item.ProductID != null)
                        if (item.ProductID > 0)
                        {
                            TProductSupplier ps = TProductSupplier.GetList(item.ProductID.Value).Find(delegate (TProductSupplier o) { return o.SupplierID == productContainer.SupplierCompanyID; });
                            if (ps != null)
                                if (ps.CostPriceStored > 0)
                                {
                                    productContainer.CostPrice = ps.CostPriceStored;
                                    addedCostPrice = true;
                                }
                        }
                }
                else
                    addedCostPrice = true;

                // The fallback reads the item as IMaterialItem. A CostEach of zero or less leaves
                // CostPrice untouched. Otherwise the purchase currency comes from the parent when
                // the parent has a currency.
                if (!addedCostPrice)
                    if (((IMaterialItem)item).CostEach > 0)
                    {
                        productContainer.CostPrice = ((IMaterialItem)item).CostEach;
                        if (((IMaterialItem)item).ParentObject != null)
                            if (((IMaterialItem)item).ParentObject is IHasCurrency)
                                productContainer.PurchaseCurrencyID = ((IHasCurrency)((IMaterialItem)item).ParentObject).CurrencyID;
                    }                   

		        // When no supplier is chosen, a product item buys only its shortfall against
		        // available stock, clamped at zero, and any other item buys its whole quantity;
		        // the sale code and unit are reused for purchasing. Example: quantity 10 with 4
		        // available gives 6; with 12 available, 10 - 12 = -2 becomes 0.
		        if (productContainer.SupplierCompanyID <= 0)
		        {
			        if (item.Product != null)
			        {
				        productContainer.PurchaseQuantity = item.Quantity - item.Product.AvailableQuantity;
				        if (productContainer.PurchaseQuantity < 0)
					        productContainer.PurchaseQuantity = 0;
			        }
			        else
			        {
				        productContainer.PurchaseQuantity = item.Quantity;
			        }
			        productContainer.SupplierProductCode = productContainer.ProductCode;
			        productContainer.UnitOfPurchase = productContainer.UnitOfSale;
		        }

                // A positive purchase quantity below one unit of purchase is raised to that unit.
                // This is a floor, not rounding to a multiple: with a unit of 5, 3 becomes 5, 7
                // stays 7 and 0 stays 0.
                if (productContainer.PurchaseQuantity > 0)
                    if (productContainer.PurchaseQuantity < productContainer.UnitOfPurchase)
                        productContainer.PurchaseQuantity = productContainer.UnitOfPurchase;    

                productContainer.OnSupplierIDChanged = SupplierIDChanged;
                productContainerList.Add(productContainer);
            }

            return productContainerList;
        }

        #region Linksupplier functions
 
        /// <summary>
        /// Creates a PO when existingPO is null and otherwise reuses existingPO. It then adds lines
        /// and links the PO only to the first non-null source, in the order job, invoice, sales
        /// order, quote, project, and calls Update once at the end.
        /// </summary>
        private static void LinkSupplierToPO(List<ProductContainer> productContainerList, TJob Job, TInvoice Invoice, TSalesOrder SalesOrder, TProject Project, TQuote Quote, TCompany supplier, List<TTaxCode> taxCodes, TPurchaseOrder existingPO = null)
        {	
            TPurchaseOrder po = null;

            if (existingPO == null)
            {
                #region Setup new Purchase Order
                // A new PO takes its company, currency, main address and carriage tax code from
                // the supplier, its creator from the current user and its prefix from settings. An
                // existing PO keeps its header as it is.
                po = new TPurchaseOrder();
                po.Add();
                po.SomethingChanged = true;

                po.Title = "";
                po.OrderDate = DateTime.Today;
                po.CompanyID = supplier.ID;
                po.Currency = supplier.Currency;
                po.CreatedByContactID = Garrora.Utils.GetContactIDFromUser(TBase.GetUserInfo().User);
                po.Prefix = Settings.PurchaseOrders.Defaults.DefaultPrefix;

                if (supplier.MainAddress != null)
                    po.AddressGrouping = supplier.MainAddress.ID;
                // The project's location becomes the delivery address only when the setting allows
                // it; a job or sales order source further down can overwrite it.
                if (Project != null)
                    if (Project.LocationAddress != null)
                        if (Settings.Projects.POCreation.UseLocationAddress)
                            po.DeliveryAddressID = Project.LocationAddressID;

                TTaxCode carriageVATCode = taxCodes.Find(o => o.Code == supplier.CarriageVATCode);
                if (carriageVATCode != null)
                    po.CarriageTaxCodeID = carriageVATCode.ID;

                #endregion
            }
            else
            {
                po = existingPO;
            }            

		    // A new PO draws on containers that have no PO, and an existing PO on every container
		    // that has any PO. AddItemToPO then drops containers that are excluded or belong to
		    // another supplier.
		    List<ProductContainer> supplierProductContainerList = existingPO != null ? productContainerList.Where(o => o.PO != null).ToList() : productContainerList.Where(o => o.PO == null).ToList();

		    foreach (ProductContainer pc in supplierProductContainerList)
		    {
				AddItemToPO(Job, Invoice, SalesOrder, Project,Quote, pc, po, supplier, taxCodes);
		    }

            #region Link to appropriate item
            // For a job, invoice, sales order or quote source, every project linked to that source
            // is also given a ProjectPO link to this PO.
            if (Job != null)
            {
                // The job number becomes OurRef. If the setting is on, the job's location replaces
                // any delivery address set earlier.
                po.OurRef = Job.FullJobNumber;
                if (Settings.JobSheets.PurchaseOrderCreation.CopyLocationToPODeliveryAddress)
                    po.DeliveryAddressID = Job.LocationAddressID;
                new TLinker(Job, po, TLinker.eLinkReason.CreatePOFromJob);
                List<TBase> projects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, Job, TLinker.eLinkReason.ProjectJS);
                // A GarroraKeyViolation from one project link is caught and ignored, so the
                // remaining projects are still linked and Update still runs.
                foreach (TProject project in projects)
                    try
                    {
                        new TLinker(project, po, TLinker.eLinkReason.ProjectPO);
                    }
                    catch (Core.Exceptions.GarroraKeyViolation) { }
            }
            else if (Invoice != null)
            {
                new TLinker(Invoice, po, TLinker.eLinkReason.CreatePOFromInvoice);
                List<TBase> projects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, Invoice, TLinker.eLinkReason.ProjectINV);
                foreach (TProject project in projects)
                    try
                    {
                        new TLinker(project, po, TLinker.eLinkReason.ProjectPO);
                    }
                    catch (Core.Exceptions.GarroraKeyViolation) { }
            }
            else if (SalesOrder != null)
            {
                new TLinker(SalesOrder, po, TLinker.eLinkReason.CreatePOFromSO);
                // The delivery address is the owner company's main address when the setting is on;
                // otherwise it is the sales order's delivery address, if it has one.
                if (Settings.PurchaseOrders.CopyOwnerCompanyMainToDeliveryAddressFromSO)
                {
                    TCompany oc = new TOwnerCompany();
                    if (oc.MainAddress != null)
                        po.DeliveryAddressID = oc.MainAddress.ID;
                }
                else
                {
                    if (SalesOrder.DeliveryAddress != null)
                        po.DeliveryAddressID = SalesOrder.DeliveryAddressID;
                }
                List<TBase> projects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, SalesOrder, TLinker.eLinkReason.ProjectSO);
                foreach (TProject project in projects)
                    try
                    {
                        new TLinker(project, po, TLinker.eLinkReason.ProjectPO);
                    }
                    catch (Core.Exceptions.GarroraKeyViolation) { }
            }
            else if (Quote != null)
            {
                new TLinker(Quote, po, TLinker.eLinkReason.CreatePOFromQuote);
                List<TBase> projects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, Quote, TLinker.eLinkReason.ProjectQuote);
                foreach (TProject project in projects)
                    try
                    {
                        new TLinker(project, po, TLinker.eLinkReason.ProjectPO);
                    }
                    catch (Core.Exceptions.GarroraKeyViolation) { }
            }
            else if (Project != null)                
                new TLinker(Project, po, TLinker.eLinkReason.ProjectPO);
            #endregion
            po.Update();
        }

        /// <summary>
        /// PI counterpart of LinkSupplierToPO. The new header has no creator, prefix or project
        /// address, and a job is the only source linked, so with no job the PI is saved without a
        /// source link.
        /// </summary>
        private static void LinkSupplierToPI(List<ProductContainer> productContainerList, TJob Job, TCompany supplier, List<TTaxCode> taxCodes, TPurchaseInvoice existingPI = null)
        {
            TPurchaseInvoice pi = null;

            if (existingPI == null)
            {
                #region Setup new Purchase Invoice
                pi = new TPurchaseInvoice();
                pi.Add();
                pi.SomethingChanged = true;

                pi.Title = "";
                pi.InvoiceDate = DateTime.Today;
                pi.CompanyID = supplier.ID;
                pi.Currency = supplier.Currency;                

                if (supplier.MainAddress != null)
                    pi.AddressGrouping = supplier.MainAddress.ID;
                
                TTaxCode carriageVATCode = taxCodes.Find(o => o.Code == supplier.CarriageVATCode);
                if (carriageVATCode != null)
                    pi.CarriageTaxCodeID = carriageVATCode.ID;
                #endregion
            }
            else
            {
                pi = existingPI;
            }            

            List<ProductContainer> supplierProductContainerList = existingPI != null ? productContainerList.Where(o => o.PI != null).ToList() : productContainerList.Where(o => o.PI == null).ToList();

            foreach (ProductContainer pc in supplierProductContainerList)
            {
                AddItemToPI(Job, pc, pi, supplier, taxCodes);
            }

            #region Link to appropriate item
            if (Job != null)
            {
                // Uses the same job setting that controls the delivery address for POs.
                if (Settings.JobSheets.PurchaseOrderCreation.CopyLocationToPODeliveryAddress)
                    pi.DeliveryAddressID = Job.LocationAddressID;
                new TLinker(Job, pi, TLinker.eLinkReason.CreatePIFromJob);
                List<TBase> projects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, Job, TLinker.eLinkReason.ProjectJS);
                foreach (TProject project in projects)
                    try
                    {
                        new TLinker(project, pi, TLinker.eLinkReason.ProjectPI);
                    }
                    catch (Core.Exceptions.GarroraKeyViolation) { }
            }
            #endregion
            // Set again here so that an existing PI passed in is also flagged before Update.
            pi.SomethingChanged = true;
            pi.Update();
        }
        
        /// <summary>
        /// Adds a line only when the container is included and its supplier matches, and otherwise
        /// does nothing; this is how a shared list of candidates is split between suppliers.
        /// </summary>
        private static void AddItemToPO(TJob Job, TInvoice Invoice, TSalesOrder SalesOrder, TProject Project, TQuote Quote, ProductContainer pc, TPurchaseOrder purchaseOrder, TCompany supplier, List<TTaxCode> taxCodes)
        {
            if (pc.Include)
            {
                if (pc.SupplierCompanyID == supplier.ID)
                {
                    TPurchaseOrderItem purchaseOrderItem = new TPurchaseOrderItem();
                    purchaseOrder.AddItem(purchaseOrderItem);
                    purchaseOrderItem.PurchaseOrderID = purchaseOrder.ID;
                    purchaseOrderItem.Quantity = pc.PurchaseQuantity;

                    #region line description


                    // A product item uses the product's plain description for both fields when the
                    // setting is on, and its own descriptions otherwise. If the item's Product is
                    // not loaded, the description stays unset. An item with no product ID falls
                    // back to its material description.
                    if (pc.ItemWithProduct != null && pc.ItemWithProduct.ProductID.HasValue)
                    {
                        // set product id
                        purchaseOrderItem.ProductID = pc.ItemWithProduct.ProductID.Value;

                        if (pc.ItemWithProduct.Product != null)
                        {
                            if (Settings.PurchaseOrders.UseDescriptionFromProductDB)
                            {
                                purchaseOrderItem.Description = pc.ItemWithProduct.Product.Description;
                                purchaseOrderItem.Description_Formatted = pc.ItemWithProduct.Product.Description;
                            }
                            else
                            {
                                purchaseOrderItem.Description = pc.ItemWithProduct.Description;
                                purchaseOrderItem.Description_Formatted = pc.ItemWithProduct.Description_Formatted;
                            }
                        }
                    }
                    else if (pc.Item is IMaterialItem)
                    {
                        purchaseOrderItem.Description = ((IMaterialItem)pc.Item).Description;
                        purchaseOrderItem.Description_Formatted = ((IMaterialItem)pc.Item).Description_Formatted;
                    }
                    #endregion

                    // Part reference, price and unit are read from the container, so any changes
                    // made to the container since InitCreatePOPIList carry through.
                    purchaseOrderItem.PartReference = pc.SupplierProductCode;
                    purchaseOrderItem.PriceEach = pc.CostPrice;
                    purchaseOrderItem.UnitOfPurchase = pc.UnitOfPurchase;                    

                    if (pc.Item is TInvoiceItem)
                    {
                        purchaseOrderItem.Sage50ProjectId = ((TInvoiceItem)pc.Item).Sage50ProjectId;
                        purchaseOrderItem.Sage50ProjectRef = ((TInvoiceItem)pc.Item).Sage50ProjectRef;
                    }

                    // With no product, or when the supplier overrides product tax codes, the
                    // supplier's MaterialsVATCode is looked up in taxCodes and left unset if
                    // absent. Otherwise the product's own tax code is used.
                    if ((purchaseOrderItem.Product == null) || supplier.OverrideProductVATCode)
                    {
                        TTaxCode materialVATCode = taxCodes.Find(o => o.Code == supplier.MaterialsVATCode);
                        if (materialVATCode != null)
                            purchaseOrderItem.TaxCodeID = materialVATCode.ID;
                    }
                    else
                    {
                        purchaseOrderItem.TaxCodeID = purchaseOrderItem.Product.TaxCodeID;
                    }

                    // Nominal code, cost centre and department are copied only when the product
                    // has a non-empty purchase nominal code; otherwise the line keeps its existing
                    // values.
                    if (purchaseOrderItem.Product != null)
                    {
                        if (purchaseOrderItem.Product.PurchaseNominalCode != null)
                        {
                            if (purchaseOrderItem.Product.PurchaseNominalCode != "")
                            {
                                purchaseOrderItem.SageNominalCode = purchaseOrderItem.Product.PurchaseNominalCode;
                                purchaseOrderItem.Sage200CostCentre = purchaseOrderItem.Product.Sage200PurchaseCostCentre;
                                purchaseOrderItem.Sage200Dept = purchaseOrderItem.Product.Sage200PurchaseDept;
                            }
                        }
                    }

                    //create link between item and po 
                    purchaseOrderItem.Update();

                    // The link reason follows the first non-null source in the order job, sales
                    // order, invoice, project, quote, which differs from the order in
                    // LinkSupplierToPO. pc.Item is cast to the item type matching that source, and
                    // its POItems_CACHED flag is cleared.
                    if (Job != null)
                    {
                        new TLinker(pc.Item, purchaseOrderItem, TLinker.eLinkReason.CreatePOFromJob);
                        ((TJobItem)pc.Item).POItems_CACHED = false;
                    }
                    else if (SalesOrder != null)
                    {
                        new TLinker(pc.Item, purchaseOrderItem, TLinker.eLinkReason.CreatePOFromSO);
                        ((TSalesOrderItem)pc.Item).POItems_CACHED = false;
                    }
                    else if (Invoice != null)
                    {
                        new TLinker(pc.Item, purchaseOrderItem, TLinker.eLinkReason.CreatePOFromInvoice);
                        ((TInvoiceItem)pc.Item).POItems_CACHED = false;
                    }
                    else if (Project != null)
                    {
                        new TLinker(pc.Item, purchaseOrderItem, TLinker.eLinkReason.ProjectPO);
                        ((TJobCostingItem)pc.Item).POItems_CACHED = false;
                    }
                    else if (Quote != null)
                    {
                        new TLinker(pc.Item, purchaseOrderItem, TLinker.eLinkReason.CreatePOFromQuote);
                        ((TQuoteItem)pc.Item).POItems_CACHED = false;
                    }
                }
            }
        }

        /// <summary>
        /// PI version of AddItemToPO with the same include, supplier, description, tax and nominal
        /// rules. It has no project ID or reference fields and links the source item only when
        /// there is a job.
        /// </summary>
        private static void AddItemToPI(TJob Job, ProductContainer pc, TPurchaseInvoice purchaseInvoice, TCompany supplier, List<TTaxCode> taxCodes)
        {
            if (pc.Include)
            {
                if (pc.SupplierCompanyID == supplier.ID)
                {
                    TPurchaseInvoiceItem purchaseInvoiceItem = new TPurchaseInvoiceItem();
                    purchaseInvoice.AddItem(purchaseInvoiceItem);
                    purchaseInvoiceItem.PurchaseInvoiceID = purchaseInvoice.ID;
                    purchaseInvoiceItem.Quantity = pc.PurchaseQuantity;

                    #region line description


                    if (pc.ItemWithProduct != null && pc.ItemWithProduct.ProductID.HasValue)
                    {
                        // set product id
                        purchaseInvoiceItem.ProductID = pc.ItemWithProduct.ProductID.Value;

                        if (pc.ItemWithProduct.Product != null)
                        {
                            if (Settings.PurchaseOrders.UseDescriptionFromProductDB)
                            {
                                purchaseInvoiceItem.Description = pc.ItemWithProduct.Product.Description;
                                purchaseInvoiceItem.Description_Formatted = pc.ItemWithProduct.Product.Description;
                            }
                            else
                            {
                                purchaseInvoiceItem.Description = pc.ItemWithProduct.Description;
                                purchaseInvoiceItem.Description_Formatted = pc.ItemWithProduct.Description_Formatted;
                            }
                        }
                    }
                    else if (pc.Item is IMaterialItem)
                    {
                        purchaseInvoiceItem.Description = ((IMaterialItem)pc.Item).Description;
                        purchaseInvoiceItem.Description_Formatted = ((IMaterialItem)pc.Item).Description_Formatted;
                    }
                    #endregion

                    purchaseInvoiceItem.PartReference = pc.SupplierProductCode;
                    purchaseInvoiceItem.PriceEach = pc.CostPrice;
                    purchaseInvoiceItem.UnitOfPurchase = pc.UnitOfPurchase;                    
                    
                    if ((purchaseInvoiceItem.Product == null) || supplier.OverrideProductVATCode)
                    {
                        TTaxCode materialVATCode = taxCodes.Find(o => o.Code == supplier.MaterialsVATCode);
                        if (materialVATCode != null)
                            purchaseInvoiceItem.TaxCodeID = materialVATCode.ID;
                    }
                    else
                    {
                        purchaseInvoiceItem.TaxCodeID = purchaseInvoiceItem.Product.TaxCodeID;
                    }

                    if (purchaseInvoiceItem.Product != null)
                    {
                        if (purchaseInvoiceItem.Product.PurchaseNominalCode != null)
                        {
                            if (purchaseInvoiceItem.Product.PurchaseNominalCode != "")
                            {
                                purchaseInvoiceItem.SageNominalCode = purchaseInvoiceItem.Product.PurchaseNominalCode;
                                purchaseInvoiceItem.Sage200CostCentre = purchaseInvoiceItem.Product.Sage200PurchaseCostCentre;
                                purchaseInvoiceItem.Sage200Dept = purchaseInvoiceItem.Product.Sage200PurchaseDept;
                            }
                        }
                    }

                    //create link between item and pi 
                    purchaseInvoiceItem.Update();

                    if (Job != null)
                    {
                        new TLinker(pc.Item, purchaseInvoiceItem, TLinker.eLinkReason.CreatePIFromJob);
                        ((TJobItem)pc.Item).POItems_CACHED = false;
                    }
                }
            }
        }

        #endregion

        #region JobFromPO functions

        /// <summary>
        /// Creates and saves a job for SelectedCompanyID, optionally copying the PO's lines. It
        /// then links the PO to the job and gives every project linked to the PO a link to the job.
        /// </summary>
        public static TJob JobFromPO(TPurchaseOrder po, int SelectedCompanyID, bool AddPoItems)
        {
            TJob Job = new TJob();
            Job.Add();
            Job.SomethingChanged = true;

            Job.CreatedByContactID = Garrora.Utils.GetContactIDFromUserID(TBase.GetUserInfo().UserID);
            Job.CompanyID = SelectedCompanyID;

            #region Do PoItems AddPoItems == true
            if (AddPoItems)
            {
                // Only lines not marked InMemoryDeleted are copied. Each becomes a material job
                // item with the line's tax code, description, part reference and order, with the
                // PO price as its cost and zero markup.
                foreach (TPurchaseOrderItem poItem in po.Items_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false))
                {
                    TJobItem Jobitem = new TJobItem();
                    Job.AddItem(Jobitem, eItemType.Material);
                    Jobitem.TaxCodeID = poItem.TaxCodeID;
                    Jobitem.Description = poItem.Description;
                    Jobitem.Description_Formatted = poItem.Description_Formatted;
                    Jobitem.PartRef = poItem.PartReference;
                    // The sell price comes from the product, or 0 for a free-text line; the unit
                    // of sale likewise falls back to 1.
                    if (poItem.Product != null)
                        Jobitem.Price = poItem.Product.SellPrice;
                    else
                        Jobitem.Price = 0;
                    Jobitem.CostEach = poItem.PriceEach;
                    Jobitem.Markup = 0;
                    Jobitem.ItemOrder = poItem.ItemOrder;

                    if (poItem.Product != null)
                        Jobitem.UnitOfSale = poItem.Product.UnitOfSale;
                    else
                        Jobitem.UnitOfSale = 1;

                    Jobitem.ItemDate = DateTime.Today;
                    // A free-text line takes the PO quantity directly. A product line instead gets
                    // a new stock-controlling allocation that holds the quantity, and the
                    // allocation is updated before its ID is copied onto the job item.
                    if (poItem.Product == null)
                        Jobitem.Quantity = poItem.Quantity;
                    else
                    {
                        // make a stock allocation
                        Jobitem.ProductAllocation = new TProductAllocation();
                        Jobitem.ProductAllocation.Add();
                        Jobitem.ProductAllocation.ParentObject = Jobitem;
                        Jobitem.ProductAllocation.ControlsStock = true;
                        Jobitem.ProductAllocation.ProductID = poItem.ProductID;
                        Jobitem.ProductAllocation.Quantity = poItem.Quantity;
                        Jobitem.ProductAllocation.Update();

                        Jobitem.ProductAllocationID = Jobitem.ProductAllocation.ID;
                    }

                    // link poitem to new job item
                    new TLinker(poItem, Jobitem, TLinker.eLinkReason.CreatePOFromJob);
                }
            }
            #endregion
            // The job is updated after all its items exist and before the PO and projects are
            // linked to it.
            Job.Update();
            // link
            new TLinker(po, Job, TLinker.eLinkReason.CreatePOFromJob);
            // link projects
            List<TBase> projects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, po, TLinker.eLinkReason.ProjectPO);
            // Each project linked to the PO with ProjectPO gets a ProjectJS link to the job;
            // unlike the PO and PI methods, no GarroraKeyViolation is caught here.
            foreach (TProject project in projects)
                new TLinker(project, Job, TLinker.eLinkReason.ProjectJS);

            return Job;
        }

        #endregion

        #endregion
    }
}
