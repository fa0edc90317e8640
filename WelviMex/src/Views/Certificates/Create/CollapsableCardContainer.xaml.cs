/*
 * Holds a titled, collapsible list of certificate cards and lets the owning view add, remove, sort
 * and text-filter them. Filtering and ShowAll only change each card's Visibility, while Sort
 * rebuilds the child list in place. Clicking the header flips the contents panel between visible
 * and collapsed. It then raises ExpanderIcon's change so the icon binding re-reads the matching
 * geometry resource.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media;

namespace WelviMex.Views.Certificates.Create
{
    /// <summary>
    /// Interaction logic for CollapsableCardContainer.xaml
    /// </summary>
    public partial class CollapsableCardContainer : StackPanel, INotifyPropertyChanged
    {
        private string _panelTitle = "";
        public string PanelTitle
        {
            get { return _panelTitle; }
            set { _panelTitle = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PanelTitle")); }
        }
        public FontWeight FontWeight { get; set; } = FontWeights.SemiBold;

        public bool ShowToggleButton
        {
            get
            {
                return canvasIcon.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    canvasIcon.Visibility = Visibility.Visible;
                }
                else
                {
                    canvasIcon.Visibility = Visibility.Collapsed;
                }
            }
        }


        public CollapsableCardContainer(string title)
        {
            InitializeComponent();
            tbTitle.Text = title;
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Looks up the icon by key from the resources in scope; TryFindResource gives null when
        /// the key is missing, and the as cast gives null for a resource that is not a
        /// PathGeometry.
        /// </summary>
        public PathGeometry ExpanderIcon
        {
            get
            {
                if (pnlContents.Visibility == Visibility.Visible)
                    return this.TryFindResource("Expander_Expanded") as PathGeometry;
                else
                    return this.TryFindResource("Expander_Collapsed") as PathGeometry;
            }
        }



        /// <summary>
        /// Every child is expected to be a CertificateCard, since the foreach casts each one.
        /// Children are copied out first because the collection cannot be changed while it is being
        /// enumerated.
        /// </summary>
        public void Sort()
        {
            var checkedCertificates = new List<CertificateCard>();
            foreach (CertificateCard c in pnlContents.Children)
            {
                checkedCertificates.Add(c);
            }

            pnlContents.Children.Clear();

            // The second OrderBy sets the primary key; because OrderBy is a stable sort, cards
            // with the same Order stay in ShortCode order. For example, codes "xxR2", "xxQ1" and
            // "xxR1" first sort to xxQ1, xxR1, xxR2, then by rank (R is 0, Q is 1) to xxR1, xxR2,
            // xxQ1.
            var orderedList = checkedCertificates.OrderBy(o => o.VerifiedTemplate.ShortCode).OrderBy(o => o.VerifiedTemplate.Order);

            foreach (var card in orderedList)
            {
                pnlContents.Children.Add(card);
            }
        }
        public void AddCard(CertificateCard Card)
        {
            pnlContents.Children.Add(Card);
        }
        public void RemoveCard(CertificateCard card)
        {
            pnlContents.Children.Remove(card);
        }

        public void ShowAll()
        {
            foreach (CertificateCard c in pnlContents.Children)
            {
                c.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Matches case-insensitively on ShortCode or Description as substrings; an empty title
        /// matches every card, which has the same effect as ShowAll.
        /// </summary>
        public void FilterCard(string title)
        {
            foreach (CertificateCard child in pnlContents.Children)
            {
                if (child.VerifiedTemplate.ShortCode.ToLower().Contains(title.ToLower()) || child.VerifiedTemplate.Description.ToLower().Contains(title.ToLower()))
                {
                    child.Visibility = Visibility.Visible;
                }
                else
                {
                    child.Visibility = Visibility.Collapsed;
                }
            }
        }
        public int Count()
        {
            return pnlContents.Children.Count;
        }
        /// <summary>
        /// Returns the first child in the current order, which may be a collapsed card, or null
        /// when the panel is empty.
        /// </summary>
        public CertificateCard GetTopCard()
        {
            CertificateCard ret = null;

            if (pnlContents.Children.Count > 0)
            {
                ret = pnlContents.Children[0] as CertificateCard;
            }


            return ret;
        }

        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // The header click does nothing while the toggle icon is hidden, so a container with
            // ShowToggleButton false cannot be collapsed by clicking.
            if (ShowToggleButton)
            {
                if (pnlContents.Visibility == Visibility.Collapsed)
                {
                    pnlContents.Visibility = Visibility.Visible;
                }
                else
                {
                    pnlContents.Visibility = Visibility.Collapsed;
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ExpanderIcon"));
            }
        }
    }
}
