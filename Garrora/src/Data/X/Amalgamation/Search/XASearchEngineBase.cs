/*
 * Runs an amalgamated search. A subclass's Init fills _searchEngines with one search item per
 * underlying object type, and the list builders ask each item for its results, wrap them as T,
 * join them into one list and number them by position. The synchronous path returns a plain list
 * or an XABindingList. The asynchronous path runs the same binding-list build on a
 * BackgroundWorker and hands a result object to a callback. Init must run before any list is
 * built, since the builders iterate _searchEngines directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Garrora.Search;

namespace Garrora.Data.X.Amalgamation.Search {
    public abstract class XASearchEngineBase {

        /// <summary>
        /// Types of which objects to search
        /// </summary>
        public enum eObjectTypes {
            Invoices,
            Credits,
            PurchaseInvoices,
            PurchaseCredits,
            PurchaseInvoiceItems,
            PurchaseCreditItems,
            InvoiceItems,
            CreditItems,
            Jobsheets,
            EngineerPlannings,
        }

        /// <summary>
        /// Leaves _objectTypes null; SetObjectTypes must supply them before an Init that reads that
        /// list.
        /// </summary>
        public XASearchEngineBase() {
        }
        public void SetObjectTypes(List<eObjectTypes> objectTypes) {
            _objectTypes = objectTypes;
        }

        public XASearchEngineBase(List<eObjectTypes> objectTypes) {
            _objectTypes = objectTypes;
        }

        protected List<eObjectTypes> _objectTypes;
        protected List<string> _requiredProperties;

        //
        // Summary:
        //     Initialises the search Engine with any parameters that it requires to be
        //     searchable or to pass to the underlying search engine
        //
        // Parameters:
        //   requiredProperties:
        //     These should be the "friendly name" of the Property fields included by the searchable
        //     field class except in the case of an id which should find the relevent object
        //     either through the IDLookup field or through a SEARCH_BUTTON if more than
        //     one property needs reolving
        //
        //   searchCriteria:
        //     Generally this will be the output from the Searchable field class derivative
        public abstract void Init(List<string> requiredProperties, TSearchCriteriaGroup searchCriteria);

        /// <summary>
        /// Set by Init; each entry adds one block of results, and the blocks appear in the final
        /// list in this order.
        /// </summary>
        protected List<XASearchItem_Base> _searchEngines;
        /// <summary>
        /// Builds the list, then gives the binding list the per-type result dictionaries and
        /// sub-properties gathered during that build, together with the engine's own required
        /// properties.
        /// </summary>
        internal static XABindingList<T> BuildBindingList<T>(XASearchEngineBase searchEngine) where T : XABase, new() {
            XABindingList<T> bl = new XABindingList<T>();
            XASearchEngineBuildListInfo info;
            List<T> list = _BuildList<T>(searchEngine, out info);
            bl.Init(list, info.dict, info.subrequiredProperties, searchEngine._requiredProperties);
            return bl;
        }
        /// <summary>
        /// Holds, keyed by each search item's generic type, what a build produced, so the binding
        /// list can be initialised from it.
        /// </summary>
        private class XASearchEngineBuildListInfo {
            public Dictionary<Type, System.Collections.IDictionary> dict { get; set; }
            public Dictionary<Type, List<string>> subrequiredProperties { get; set; }
            public Dictionary<Type, TSearchCriteriaGroup> subsearchGroups { get; set; }
            public XASearchEngineBuildListInfo() {
                dict = new Dictionary<Type, System.Collections.IDictionary>();
                subrequiredProperties = new Dictionary<Type, List<string>>() ;
                subsearchGroups = new Dictionary<Type, TSearchCriteriaGroup>();
            }
        }
        /// <summary>
        /// The info object created here is overwritten by the out parameter, so only the list
        /// reaches the caller.
        /// </summary>
        public static List<T> BuildList<T>(XASearchEngineBase searchEngine) where T : XABase, new() {
            XASearchEngineBuildListInfo info = new XASearchEngineBuildListInfo();
            return _BuildList<T>(searchEngine, out info);
        }

        private static List<T> _BuildList<T>(XASearchEngineBase searchEngine, out XASearchEngineBuildListInfo buildInfo) where T : XABase, new() {
            buildInfo = new XASearchEngineBuildListInfo();
            List<T> _list = new List<T>();
            // A NullReferenceException arises here if Init has not set _searchEngines. Two search
            // items with the same generic type make the Dictionary.Add calls below throw
            // ArgumentException.
            foreach (XASearchItem_Base sei_b in searchEngine._searchEngines) {
                buildInfo.subrequiredProperties.Add(sei_b.GetGenericType(), sei_b.RequiredProperties);
                buildInfo.subsearchGroups.Add(sei_b.GetGenericType(), sei_b.SearchCriteria);
                List<T> sublist = new List<T>();
                // The item appends its wrapped results to sublist and returns its raw result
                // dictionary, which is stored under the item's type.
                System.Collections.IDictionary subdict = sei_b.GetDictionary<T>(sublist);
                buildInfo.dict.Add(sei_b.GetGenericType(), subdict);
                _list.AddRange(sublist);
            }
            // Numbers items across the joined list: two invoice results followed by one credit
            // result get IndexInList 0, 1 and 2.
            int index = 0;
            foreach (T itm in _list) itm.IndexInList = index++;
            return _list;
        }

        public XABindingList<T> GetBindingList<T>() where T : XABase, new() {
            return BuildBindingList<T>(this);
        }

        public List<T> GetList<T>() where T : XABase, new() {
            return BuildList<T>(this);
        }

        public class XABindingList_ASyncResults_Base {

        }
        
        public class XABindingList_ASyncResults<T> : XABindingList_ASyncResults_Base where T : XABase, new() {
            public enum eResult {
                Success,
                Cancelled,
                Error
            }
            public eResult Result { get; private set; }
            public string ErrorText { get; private set; }
            public XABindingList<T> BindingList { get; private set; }
            public Dictionary<string, object> ExData { get; internal set; }

            public XABindingList_ASyncResults(eResult result, XABindingList<T> bindingList, string errorText, Dictionary<string, object> exdata) {
                // Copies the entries into a new dictionary, so later changes to the caller's
                // dictionary do not reach the result; a null exdata gives an empty one.
                ExData = new Dictionary<string, object>();
                if (exdata != null) {
                    foreach (KeyValuePair<string, object> kvp in exdata) {
                        ExData.Add(kvp.Key, kvp.Value);
                    }
                }
                Result = result;
                BindingList = bindingList;
                ErrorText = errorText;
            }

        }

        /// <summary>
        /// Lets the worker handlers drive any builder without knowing its element type: Build runs
        /// on the worker thread and FireCompleteAction on completion.
        /// </summary>
        private abstract class XA_ASyncBuilder_Base {

            public XA_ASyncBuilder_Base() {

            }
            public abstract void Build();
            public abstract void FireCompleteAction(bool cancelled, string errortext);
        }

        private class XABindingList_ASyncBuilder<T> : XA_ASyncBuilder_Base where T : XABase, new() {
            private XABindingList<T> BindingList;
            /// <summary>
            /// The int returned by this callback is discarded.
            /// </summary>
            public Func<XABindingList_ASyncResults<T>, int> ListBuildCompleteAction;
            public XABindingList_ASyncBuilder(XASearchEngineBase searchEngine, Dictionary<string, object> exData) {
                _exData = exData;
                SearchEngine = searchEngine;
            }
            private Dictionary<string, object> _exData;

            public XASearchEngineBase SearchEngine { get; private set; }
            public override void Build() {
                BindingList = BuildBindingList<T>(SearchEngine);
            }
            /// <summary>
            /// A cancel outranks an error, and any non-empty error text means Error. The text is
            /// passed on only for Error, otherwise an empty string. BindingList is still null if
            /// Build threw.
            /// </summary>
            public override void FireCompleteAction(bool cancelled, string error) {
                if (ListBuildCompleteAction != null) {
                    XABindingList_ASyncResults<T>.eResult result = XABindingList_ASyncResults<T>.eResult.Success;
                    if (cancelled) {
                        result = XABindingList_ASyncResults<T>.eResult.Cancelled;
                    } else if(!string.IsNullOrEmpty(error)) {
                        result = XABindingList_ASyncResults<T>.eResult.Error;
                    }
                    XABindingList_ASyncResults<T> dat = new XABindingList_ASyncResults<T>(result, BindingList, result == XABindingList_ASyncResults<T>.eResult.Error ? error : "", _exData); 
                    ListBuildCompleteAction(dat);
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. CancellationPending is checked only after Build returns, so a
        /// cancel request does not stop the build; it only marks the outcome as Cancelled.
        /// </summary>
        private void _XA_ASync_BGW_Work(object sender, DoWorkEventArgs e) {
            if (e.Argument is XA_ASyncBuilder_Base) {
                ((XA_ASyncBuilder_Base)e.Argument).Build();
                e.Result = (XA_ASyncBuilder_Base)e.Argument;
                if (((System.ComponentModel.BackgroundWorker)sender).CancellationPending) {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs where RunWorkerCompleted is raised. The builder comes as sender, because e.Result
        /// cannot be read after a cancel or an exception, so the callback fires in all three cases.
        /// </summary>
        private void _XA_ASync_BGW_WorkCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            if (sender is XA_ASyncBuilder_Base) {
                ((XA_ASyncBuilder_Base)sender).FireCompleteAction(e.Cancelled, e.Error == null ? "" : e.Error.Message);
            }
        }

        /// <summary>
        /// Returns the worker so the caller can request a cancel through CancelAsync, which works
        /// because WorkerSupportsCancellation is set.
        /// </summary>
        public System.ComponentModel.BackgroundWorker GetBindingList_ASync<T>(Func<XABindingList_ASyncResults<T>, int> ListBuildCompleteAction, Func<Object, System.ComponentModel.BackgroundWorker, int> fstart, Dictionary<string, object> exData) where T : XABase, new() {
            System.ComponentModel.BackgroundWorker bgm = new System.ComponentModel.BackgroundWorker();
            bgm.WorkerSupportsCancellation = true;
            bgm.DoWork += _XA_ASync_BGW_Work;
            XABindingList_ASyncBuilder<T> ab = new XABindingList_ASyncBuilder<T>(this, exData);
            ab.ListBuildCompleteAction = ListBuildCompleteAction;
            // The lambda passes the builder instead of the worker as sender, so the completion
            // handler reaches the callback and extra data without reading e.Result.
            bgm.RunWorkerCompleted += (s, e) => _XA_ASync_BGW_WorkCompleted(ab, e);
            // fstart runs before RunWorkerAsync, so the caller gets the engine and the worker to
            // attach handlers or keep a reference before any work begins.
            if (fstart != null) fstart(this, bgm);
            // The builder goes in as the DoWork argument, which the work handler type-checks
            // before calling Build.
            bgm.RunWorkerAsync(ab);
            return bgm;
        }
    }
}
