/*
 * Shows the classification links of a parent object and guards every edit to them with the
 * parent's lock. Init empties the link collection and unhooks its handlers. It then refills the
 * collection from the parent's classifications, including defaults, and subscribes to each link's
 * property changes. Each later change on a link runs the handler, which tries to lock the parent
 * and cancels that link's edit when the lock is refused. The control is its own data context, so
 * markup bindings resolve against ClassificationLinks and SelectedClassification.
 */
using Garrora;
using Garrora.Interfaces;
using Garrora.Data;
using Garrora.Search;
using WelviMex.DesktopObjects;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WelviMex.Views.Address_Book
{
    /// <summary>
    /// Interaction logic for ClassificationListControl.xaml
    /// </summary>
    public partial class ClassificationListControl : UserControl
    {
        #region classes
        #endregion

        #region vars

        /// <summary>
        /// Created once and reused: Init clears and refills this same instance, so bindings to
        /// ClassificationLinks keep tracking it.
        /// </summary>
        private GarroraObservableCollection<Garrora.Data.TClassificationLink> _ClassificationLinks = new GarroraObservableCollection<TClassificationLink>();
        /// <summary>
        /// Set only when Init receives a parent implementing IHasClassifications; this is the
        /// object the handler tries to lock.
        /// </summary>
        private TBase parentObjectWithClassifications;
        #endregion

        #region properties
        public GarroraObservableCollection<TClassificationLink> ClassificationLinks
        {
            get { return _ClassificationLinks; }
        }

        private TClassificationLink _SelectedClassification;

        public TClassificationLink SelectedClassification
        {
            get { return _SelectedClassification; }
            set { _SelectedClassification = value; }
        }
        #endregion

        #region control infrastructure
        public ClassificationListControl()
        {
            // Set before InitializeComponent so bindings created while loading the markup already
            // have this control as their source.
            this.DataContext = this;
            InitializeComponent();
        }
        /// <summary>
        /// Must run before the collection is cleared; otherwise removed links would keep calling
        /// the handler and keep locking the parent.
        /// </summary>
        private void TearDownEventHooks(GarroraObservableCollection<Garrora.Data.TClassificationLink> Links)
        {
            foreach (var link in Links)
            {
                link.PropertyChanged -= SelectedClassification_PropertyChanged;
            }
        }
        private void HookupProeprtyChangedEvents(GarroraObservableCollection<Garrora.Data.TClassificationLink> Links)
        {
            foreach (var link in Links)
            {
                var l = link as Garrora.Data.TBase;
                
                l.UseINotifyPropertyChanged = true;
                l.PropertyChanged += SelectedClassification_PropertyChanged;
            }
        }
        #endregion

        #region public interface
        public void Init(TBase parent)
        {
            // Teardown runs only when links exist, so a first call or an empty collection skips
            // the unhooking.
            if (_ClassificationLinks != null && _ClassificationLinks.Count > 0)
            {
                TearDownEventHooks(_ClassificationLinks);
                _ClassificationLinks.Clear();
            }

            if (parent is IHasClassifications)
            {
                parentObjectWithClassifications = parent;
                _ClassificationLinks.AddRange(((IHasClassifications)parent).ClassificationContainer.ClassificationsIncludingDefaults, false);
                HookupProeprtyChangedEvents(_ClassificationLinks);
            }
        }
        #endregion

        #region protected interface
        #endregion

        #region private methods
        #endregion

        #region event handlers
        /// <summary>
        /// Runs for any property change on any hooked link, so Lock(false) is attempted on each
        /// such change.
        /// </summary>
        private void SelectedClassification_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            
            // Any edit to a link requires the parent to be lockable; if the lock fails, the edit
            // on the edited link is undone. With no parent set, edits pass through
            // unchecked.
            if (parentObjectWithClassifications != null
                && !parentObjectWithClassifications.Lock(false))
            {
                ((TClassificationLink)sender).Cancel();
            }
            
        }
        #endregion
    }
}
