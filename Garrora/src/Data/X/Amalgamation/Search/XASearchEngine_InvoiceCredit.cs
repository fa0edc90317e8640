/*
 * Obsolete search engine over invoices and credits. Init maps the amalgamated XAInvoiceCredit
 * criteria onto invoice and credit field types and creates one search item for each of those two
 * types selected in _objectTypes. Invoice items are added before credit items, so in built lists
 * invoices come before credits. If neither type is selected, no search items exist and the lists
 * come out empty.
 */
using System.Collections.Generic;

using Garrora.Search;

namespace Garrora.Data.X.Amalgamation.Search {
    [System.Obsolete("Not used anymore, but users may have teplated reports that use it so keep it in but dont use going forward.")]
    public class XASearchEngine_InvoiceCredit : XASearchEngineBase {

        public XASearchEngine_InvoiceCredit(List<eObjectTypes> objectTypes) : base(objectTypes) { }

        public override void Init(List<string> requiredProperties, TSearchCriteriaGroup searchCriteria) {
            _requiredProperties = requiredProperties;
            _searchEngines = new List<XASearchItem_Base>();
            Dictionary<System.Type, List<string>> subrequired = new Dictionary<System.Type, List<string>>();
            // Sub-properties for both types are worked out from the requested properties, whether
            // or not that type is then searched.
            List<string> invoicesubrequired = XAmalgamationItemBase.GetSubObjectProperties<XInvoice, XAInvoiceCredit>(requiredProperties);
            List<string> creditsubrequired = XAmalgamationItemBase.GetSubObjectProperties<XCredit, XAInvoiceCredit>(requiredProperties);
            // Instance used only to call BuildMappedSearchCriteriaGroup.
            XAInvoiceCredit dummyobject = new XAInvoiceCredit();

            Dictionary<System.Type, TSearchCriteriaGroup> searchGroups = new Dictionary<System.Type, TSearchCriteriaGroup>();
            if (_objectTypes.Contains(eObjectTypes.Invoices)) {
                // Turns criteria stated in XAInvoiceCreditField terms into TInvoiceField terms, so
                // the invoice search runs on its own fields.
                TSearchCriteriaGroup invsearch = dummyobject.BuildMappedSearchCriteriaGroup(typeof(XAInvoiceCreditField), typeof(TInvoiceField), searchCriteria);
                subrequired.Add(typeof(XInvoice), invoicesubrequired);
                searchGroups.Add(typeof(XInvoice), invsearch);
                _searchEngines.Add(new XASearchItem<XInvoice>(invsearch, invoicesubrequired));
            }

            if (_objectTypes.Contains(eObjectTypes.Credits)) {
                TSearchCriteriaGroup credsearch = dummyobject.BuildMappedSearchCriteriaGroup(typeof(XAInvoiceCreditField), typeof(TCreditField), searchCriteria);
                subrequired.Add(typeof(XCredit), creditsubrequired);
                searchGroups.Add(typeof(XCredit), credsearch);
                _searchEngines.Add(new XASearchItem<XCredit>(credsearch, creditsubrequired));
            }
        }

        public XABindingList<XAInvoiceCredit> GetXABindingList() {
            return base.GetBindingList<XAInvoiceCredit>();
        }

        public List<XAInvoiceCredit> GetList() {
            return base.GetList<XAInvoiceCredit>();
        }
    }
}
