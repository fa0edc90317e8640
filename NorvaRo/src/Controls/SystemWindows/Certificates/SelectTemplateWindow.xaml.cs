/*
 * Dialog that lists certificate data records flagged as templates, optionally limited to one short
 * code, so the user can pick one. The constructor loads the list into Templates and then makes the
 * window its own data context. Double-clicking the grid or pressing the primary button closes with
 * true, and the default button closes with false.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

using System.Collections.ObjectModel;

using DevExpress.Xpf.Grid;

using Garrora.ControlLibrary;
using Garrora.ControlLibrary.Window;

using Garrora.Data.X;
using Garrora.Data;
using Garrora.Search;

using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;

using Binding = System.Windows.Data.Binding;
using DevExpress.Xpf.Editors;

using System.Windows.Threading;

using Garrora.ControlLibrary.Buttons;

namespace NorvaRo.Controls.SystemWindows.Certificates
{
    /// <summary>
    /// Interaction logic for SelectTemplateWindow.xaml
    /// </summary>
    public partial class SelectTemplateWindow : GarroraBaseWindow
    {
        public ObservableCollection<XCertificateData> Templates { get; set; }
        public XCertificateData SelectedTemplate { get; set; }

        public SelectTemplateWindow(string Shortcode)
        {
            InitializeComponent();
            // RefreshList must run after InitializeComponent because it reads the grid's columns,
            // and Templates is filled before DataContext is set.
            RefreshList(Shortcode);
            DataContext = this;
        }

        private void RefreshList(string filterShortCode)
        {
            var _dataItem = new XCertificateData();


            // Only the field names of visible grid columns are requested, plus BaseColourHex,
            // which is added whatever the columns are.
            List<string> displayProps = new List<string>();
            foreach (GridColumn column in GC_CertificateList.Columns)
            {
                if (column.Visible == true)
                {
                    displayProps.Add(column.FieldName);
                }
            }
            displayProps.Add("BaseColourHex");

            List<XCertificateData> CertList = new List<XCertificateData>();

            //Base Criteria

            //Filter Template only
            TSearchCriteriaGroup newCriteria = new TSearchCriteriaGroup();
            // Every query keeps only rows whose IsTemplate equals true; a non-blank short code
            // adds a second item to the same group, an equality filter on ShortCode.
            newCriteria.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate", eSearchOperator.EQUALS, true));
            
            if (!string.IsNullOrWhiteSpace(filterShortCode))
            {
                newCriteria.Items.Add(new TSearchCriteriaItem("Certificate Type|(string)|CertificateData|ShortCode", eSearchOperator.EQUALS, filterShortCode));
            }

            CertList = _dataItem.GetList<XCertificateData>(displayProps, newCriteria);

            // A new collection replaces the previous one instead of being merged with it.
            Templates = new ObservableCollection<XCertificateData>(CertList);
        }

        private void GC_CertificateList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // This closes with true even if no row is selected.
            DialogResult = true;
        }

        private void GarroraPrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void GarroraDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }


}
