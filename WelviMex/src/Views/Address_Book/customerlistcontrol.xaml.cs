/*
 * Lists companies in a grid and lets the user jump to one by typing a name prefix. Each keystroke
 * restarts a short timer whose elapsed handler waits for 300 ms of quiet, then runs DoLocate on
 * the UI thread; Enter runs it at once. DoLocate queries companies by name prefix, shortening the
 * prefix one character at a time until something matches. It then selects the alphabetically first
 * match, reloading the grid list when that company is missing from it. Moving grid focus raises
 * OnCompanySelected with the new company's ID. Init must run before any locate, because the search
 * reads CompanyData.
 */
using Garrora;
using Garrora.Data.X;
using Garrora.Search;
using Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.Address_Book
{
    /// <summary>
    /// Interaction logic for CustomerListControl.xaml
    /// </summary>
    public partial class CustomerListControl : UserControl
    {
        public delegate void OnCompanySelectedHandler(int CompanyID);
        public event OnCompanySelectedHandler OnCompanySelected;

        public delegate void OnRowChangingHandler(object oldRow, object newRow, RowChangingEventArgs args);
        public event OnRowChangingHandler OnRowChanging;

        public class RowChangingEventArgs : EventArgs
        {
            public bool Cancel { get; set; }
        }

        /// <summary>
        /// This same list instance is the grid's ItemsSource; ReloadCompanys clears and refills it
        /// in place, so the grid has to be refreshed afterwards.
        /// </summary>
        private System.Collections.Generic.List<XCompany> CompanyData { get;set; }

        System.Timers.Timer tmrLocate = new System.Timers.Timer();

        DateTime _lastKeyPress = DateTime.Now;
        private string crmSearchField = "Name|(string)|Company|***VIRTUAL_COMPANY_NAME";
        private Garrora.Data.X.XCompany SearchObject = new XCompany();

        public CustomerListControl()
        {
            InitializeComponent();

            DataContext = this;
            tmrLocate.Elapsed += TmrLocate_Elapsed;
            tmrLocate.Enabled = false;
            // Ticks every 50 ms while enabled, and each tick checks the quiet period, so the
            // search fires roughly 300 to 350 ms after the last keystroke.
            tmrLocate.Interval = 50;
        }

        public void Init(List<XCompany> Companies = null)
        {
            // The companies come from the main shell's default company list. This method allows us to just update our grid list from them.
            if (Companies == null)
            {
                ReloadCompanys();
            }
            else
            {
                // Copied into a new list, so the in-place Clear in ReloadCompanys never empties
                // the caller's list.
                CompanyData = new List<XCompany>(Companies);
            }
            

            CompanyGrid.ItemsSource = CompanyData;
        }

        private void tbLocate_TextChanged(object sender, TextChangedEventArgs e)
        {
            _lastKeyPress = DateTime.Now;
            tmrLocate.Stop();
            // Stop followed by Start restarts the timer, so ticks resume counting from this
            // keystroke.
            tmrLocate.Start();
        }

        private void TmrLocate_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (DateTime.Now - _lastKeyPress > new TimeSpan(0, 0, 0, 0, 300))
            {
                tmrLocate.Enabled = false;
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so the text box and
                // grid are reached through the dispatcher.
                this.Dispatcher.Invoke(new Action(DoLocate));
            }
        }

        private void SelectInGrid(XCompany model)
        {
            var rowHandle = CompanyGrid.FindRow(model);
            CompanyGrid.View.FocusedRowHandle = rowHandle;
            CompanyGrid.SelectedItem = model;
        }

        private void DoLocate()
        {
            object text = tbLocate.GetValue(TextBox.TextProperty);

            // An empty box selects the first row and skips the search.
            if (text == null || text.ToString() == "")
            {
                CompanyGrid.SelectItem(0);
                return;
            }

            bool flag = true;
            bool found = false;

            string searchString = text.ToString();
            // flag forces one pass; after that the loop continues while the prefix is non-empty
            // and nothing is found. Example: "Acx" finds nothing, so "Ac" is tried, hits, and the
            // loop stops. For a single unmatched "Q" the prefix becomes empty and the loop ends
            // without searching an empty pattern.
            while ((flag || (searchString != "" )) && !found)
            {
                flag = false;

                // first we search crm
                TSearchCriteriaGroup group = new TSearchCriteriaGroup();
                group.Items.Add(new TSearchCriteriaItem(crmSearchField, eSearchOperator.LIKE, searchString + "%" ));

                TSearch s = new TCompanySearch();
                List<XCompany> foundCompanies = SearchObject.GetList<XCompany>(new List<string>() { nameof(XCompany.DisplayName) }, group, "");

                if (foundCompanies.Count > 0)
                {
                    // Sorted so the alphabetically first match by DisplayName is the one selected.
                    foundCompanies.Sort((XCompany a, XCompany b) =>  a.DisplayName.CompareTo(b.DisplayName));

                    var company = CompanyData.FirstOrDefault(o => o.ID == foundCompanies[0].ID);
                        

                    if (company != null)
                    {
                        SelectInGrid(company);
                    }
                    else
                    {
                        // company found in search but not in our grid data. This means a new one was added with hte search criteia. Load all and search again
                        ReloadCompanys();
                        // Needed because ReloadCompanys changed the bound list in place.
                        CompanyGrid.RefreshData();

                        company = CompanyData.FirstOrDefault(o => o.ID == foundCompanies[0].ID);

                        if (company != null)
                        {
                            // found it, select it, otherwise just fail
                            SelectInGrid(company);
                        }
                    }
                    // Set whenever the search returned hits, even if the company is still absent
                    // from the grid, so the prefix is not shortened further.
                    found = true;
                }
                if (searchString != "")
                {
                    searchString = searchString.Substring(0, searchString.Length - 1);
                }
            }
        }

        public void ReloadCompanys()
        {
            if (CompanyData == null)
            {
                CompanyData = new List<XCompany>();
            }
            else
            {
                CompanyData.Clear();
            }

            XCompany filteringObject = new XCompany();
            var tempData = filteringObject.GetList<XCompany>(new List<string>() { XCompany.GetPropertyName(() => filteringObject.MainAddressText), XCompany.GetPropertyName(() => filteringObject.DisplayName) });
            // The full list is sorted by display name before being copied into CompanyData, which
            // fixes the grid's row order.
            tempData.Sort((XCompany a, XCompany b) => a.DisplayName.CompareTo(b.DisplayName));
            CompanyData.AddRange(tempData);
        }

        private void tbLocate_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                DoLocate();
            }
        }

        private void CompanyGridView_FocusedRowHandleChanging(object sender, Controls.FocusedRowHandleChangingEventArgs e)
        {
            XCompany selectedCompany = CompanyGrid.GetRow(e.NewHandle) as XCompany;

            // When the new handle has no XCompany row, no event is raised.
            if (selectedCompany != null)
            {
                OnCompanySelected?.Invoke(selectedCompany.ID);
            }
        }
    }
}
