/*
 * Modal picker over a fixed list of three flavour names, with the window bound to itself as its
 * data context. The constructor fills the list. A double-click on the grid and the OK button both
 * end the dialog with a true result, whether or not a flavour is selected.
 */
using WelviMex.Helpers;
using Garrora;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;

namespace WelviMex.Debug
{
    /// <summary>
    /// Interaction logic for MinorFlavourSelection.xaml
    /// </summary>
    public partial class MinorFlavourSelection : Window, INotifyPropertyChanged
    {
        private List<string> _FlavourNames;
        private string _SelectedFlavour;

        public List<string> FlavourNames
        {
            get { return _FlavourNames; }
            set
            {
                _FlavourNames = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// No code in this class assigns this property; it changes only through outside writes such
        /// as data binding.
        /// </summary>
        public string SelectedFlavour
        {
            get { return _SelectedFlavour; }
            set
            {
                _SelectedFlavour = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public MinorFlavourSelection()
        {
            // Assigned before InitializeComponent, when no handler is attached to PropertyChanged
            // yet, so the notification reaches no one and the bindings read the list once
            // DataContext is set.
            FlavourNames = new List<string> { "Generic", "ELLATRA", "Gas" };
            InitializeComponent();
            DataContext = this;
        }

        private void GC_MinorFlavors_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
