/*
 * Hosts a row status indicator whose visible child and icon follow two dependency properties,
 * MergeStatus and CertificateColour. A shared static callback sends each property change to the
 * instance: a status change picks one child of panelControls to show and, for the icon states,
 * swaps the bound StatusGeometry, while a colour change is copied into StatusColour. The control
 * is its own DataContext, so those two plain properties raise PropertyChanged for the XAML
 * bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;

namespace WelviMex.Views.Sync
{
    /// <summary>
    /// Interaction logic for ListStatusControl.xaml
    /// </summary>
    public partial class ListStatusControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The callback only runs when the value actually changes, so the default None never
        /// triggers it; the constructor sets the initial state itself.
        /// </summary>
        public static readonly DependencyProperty MergeStatusProperty =
            DependencyProperty.Register("MergeStatus", typeof(Garrora.Data.TCertificateData.eMergingStatus), typeof(ListStatusControl),
            new FrameworkPropertyMetadata(Garrora.Data.TCertificateData.eMergingStatus.None, new PropertyChangedCallback(DPPropertychanged)));

        /// <summary>
        /// Registered under the CLR property name CertificateColour, which is the name bindings in
        /// XAML use.
        /// </summary>
        public static readonly DependencyProperty CertificateRowProperty =
            DependencyProperty.Register("CertificateColour", typeof(string), typeof(ListStatusControl),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(DPPropertychanged)));

        public Garrora.Data.TCertificateData.eMergingStatus MergeStatus
        {
            get { return (Garrora.Data.TCertificateData.eMergingStatus)GetValue(MergeStatusProperty); }
            set { SetValue(MergeStatusProperty, value); }
        }

        public string CertificateColour
        {
            get { return (string)GetValue(CertificateRowProperty); }
            set { SetValue(CertificateRowProperty, value); }
        }

        Geometry _StatusGeom;
        public Geometry StatusGeometry
        {
            get { return _StatusGeom; }
            set { _StatusGeom = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusGeometry")); }
        }
        string _StatusColour;
        public string StatusColour
        {
            get { return _StatusColour; }
            set { _StatusColour = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusColour")); }
        }


        /// <summary>
        /// Shared by both dependency properties; args.Property tells which one changed, and
        /// elements that are not a ListStatusControl are ignored.
        /// </summary>
        private static void DPPropertychanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

            ListStatusControl _this = obj as ListStatusControl;
            if (_this != null)
            {
                if (args.Property == MergeStatusProperty)
                {
                    Garrora.Data.TCertificateData.eMergingStatus newVal = (Garrora.Data.TCertificateData.eMergingStatus)args.NewValue;
                    _this.setStatusGeom(newVal);
                }
                else if (args.Property == CertificateRowProperty)
                {
                    // A null colour is skipped, so StatusColour keeps its previous value.
                    if (args.NewValue != null)
                    {
                        _this.StatusColour = args.NewValue.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Only Complete and Error replace StatusGeometry; for Working and Open the last geometry
        /// is kept, but it stays hidden because the icon canvas is collapsed.
        /// </summary>
        internal void setStatusGeom(Garrora.Data.TCertificateData.eMergingStatus ms)
        {
            switch (ms)
            {
                case Garrora.Data.TCertificateData.eMergingStatus.Complete:
                    // If the resource is missing or is not a PathGeometry, the as-cast yields null
                    // and the icon draws nothing.
                    StatusGeometry = TryFindResource("MergeTick") as PathGeometry;
                    setControlVisible(canvasIcon.Name);
                    break;
                case Garrora.Data.TCertificateData.eMergingStatus.Error:
                    StatusGeometry = TryFindResource("MergeCross") as PathGeometry;
                    setControlVisible(canvasIcon.Name);
                    break;
                case Garrora.Data.TCertificateData.eMergingStatus.Working:
                    setControlVisible(pbMain.Name);
                    break;
                case Garrora.Data.TCertificateData.eMergingStatus.Open:
                    setControlVisible(open.Name);
                    break;
                // This covers None and any other status.
                default:
                    setControlVisible(blob.Name);
                    break;
            }

        }

        /// <summary>
        /// Shows the single child whose Name matches and collapses all the others, so exactly one
        /// indicator is visible when a name matches and none when it doesn't.
        /// </summary>
        private void setControlVisible(string name)
        {
            foreach (FrameworkElement ctrl in panelControls.Children)
            {
                ctrl.Visibility = (ctrl.Name == name) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public ListStatusControl()
        {
            InitializeComponent();
            // Must come after InitializeComponent, since setStatusGeom uses the named elements
            // that it creates.
            DataContext = this;
            setStatusGeom(Garrora.Data.TCertificateData.eMergingStatus.None);
        }
    }
}
