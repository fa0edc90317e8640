/*
 * Shows one verified template as a clickable card whose bindings resolve against a nested wrapper
 * model rather than against the card itself. The wrapper passes most fields straight through from
 * the template and adds a few settable, change-notifying values: favourite state, remaining
 * numbers, purchase link and selection. Clicking the favourite icon locks the template, flips the
 * flag, tells subscribers and then saves. Clicking the basket opens the purchase link when one is
 * set. Three visibility switches let the owning view hide the favourite badge, the numbers badge
 * and the basket.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garrora.Data;
using Garrora.Utilities;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WelviMex.Views.Certificates.Create
{
    /// <summary>
    /// Interaction logic for CertificateCard.xaml
    /// </summary>
    public partial class CertificateCard : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Wraps a template for binding. The pass-through properties read the template on every get
        /// and never raise PropertyChanged, so changes made to the template behind this wrapper are
        /// not pushed to the view; only the four settable properties notify.
        /// </summary>
        public class VTemaplteModel : INotifyPropertyChanged
        {
            private TVerifiedTemplate Template { get; set; }
            public VTemaplteModel(TVerifiedTemplate temp)
            {
                Template = temp;
            }

            public string SchemaGUID { get { return Template.SchemaGUID; } }
            public string ShortCode { get { return Template.ShortCode; } }
            public string Description { get { return Template.Description; } }
            public string BaseColourHex { get { return Template.BaseColourHex; } }
            public string CategoryID { get { return Template.CategoryID; } }
            public string PackGuid { get { return Template.PackGuid; } }
            private string _PurchaseURL;
            public string PurchaseURL
            {
                get
                {
                    return _PurchaseURL;
                }
                set
                {
                    _PurchaseURL = value;
                    RaisePropertyChanged("PurchaseURL");
                }
            }

            private bool _isFav;
            public bool Favourite
            {
                get
                {
                    return _isFav;
                }
                set
                {
                    _isFav = value;
                    RaisePropertyChanged("Favourite");
                }
            }

            private int _NumbersLeft;
            public int CertNumbersLeft
            {
                get
                {
                    return _NumbersLeft;
                }
                set
                {
                    _NumbersLeft = value;
                    RaisePropertyChanged("CertNumbersLeft");
                }
            }

            /// <summary>
            /// Sort rank taken from one character of ShortCode: index 3 for six-character codes,
            /// and index 2 for other codes longer than two characters. For example, "ABQ12" has
            /// length 5, so ShortCode[2] is 'Q' and the rank is 1; "ABCG12" has length 6, so
            /// ShortCode[3] is 'G' and the rank is 2. Codes of two characters or fewer keep '\0'
            /// and, like any unlisted character, rank 0, the same as 'R'.
            /// </summary>
            public int Order
            {
                get
                {
                    char order = '\0';
                    if (ShortCode.Length > 2)
                    {
                        // GB-5068
                        // To be compatible with upgrade pack templates, need to move this position by one character
                        if (ShortCode.Length == 6)
                        {
                            order = ShortCode[3];
                        }
                        else
                            order = ShortCode[2];
                    }

                    switch (order)
                    {
                        case 'R': return 0;
                        case 'Q': return 1;
                        case 'G': return 2;
                        case 'U': return 3;
                        default: return 0;
                    }
                }
            }

            public int ID
            {
                get
                {
                    return Template.ID;
                }
            }
            /// <summary>
            /// Passes false to the template's Lock and returns its result; the favourite click only
            /// changes anything when this returns true.
            /// </summary>
            public bool Lock()
            {
                return Template.Lock(false);
            }

            public void Update()
            {
                Template.Update();
            }

            public TVerifiedTemplate GetTTemplate()
            {
                return Template;
            }


            private bool _IsSelected;
            public bool IsSelected
            {
                get
                {
                    return _IsSelected;
                }
                set
                {
                    _IsSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }



            private void RaisePropertyChanged(string property)
            {
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(property));
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// Set once in the constructor and also used as the DataContext, so it is the same object
        /// the XAML bindings see.
        /// </summary>
        public CertificateCard.VTemaplteModel VerifiedTemplate { get; private set; }



        /// <summary>
        /// Raised with the card itself after the favourite flag has flipped but before the template
        /// is saved, so handlers already read the new Favourite value.
        /// </summary>
        public delegate void OnFavouriteChangedHandler(CertificateCard sender);
        public event OnFavouriteChangedHandler OnFavouriteChanged;

        /// <summary>
        /// These three switches use Collapsed rather than Hidden, so a hidden element takes no
        /// layout space; the getters report true only for Visible.
        /// </summary>
        public bool ShowFavoritesIcon
        {
            get
            {
                return favoritesBadge.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    favoritesBadge.Visibility = Visibility.Visible;
                }
                else
                {
                    favoritesBadge.Visibility = Visibility.Collapsed;
                }
            }
        }
        public bool ShowNumbersBadge
        {
            get
            {
                return badge.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    badge.Visibility = Visibility.Visible;
                }
                else
                {
                    badge.Visibility = Visibility.Collapsed;
                }
            }
        }

        public bool ShowBasket
        {
            get
            {
                return purchaseBasket.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    purchaseBasket.Visibility = Visibility.Visible;
                }
                else
                {
                    purchaseBasket.Visibility = Visibility.Collapsed;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Thickness BorderPadding { get; set; } = new Thickness(20);

        public CertificateCard(TVerifiedTemplate template)
        {
            // The model is built before InitializeComponent, so it already exists when the
            // DataContext is set right after.
            VerifiedTemplate = new VTemaplteModel(template);
            InitializeComponent();
            DataContext = VerifiedTemplate;


        }

        private void Path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Anything thrown by locking, by the handlers or by the save is caught and
                // dropped, and the click is still marked handled below.
                if (VerifiedTemplate.Lock() != false)
                {
                    VerifiedTemplate.Favourite = !VerifiedTemplate.Favourite;
                    OnFavouriteChanged?.Invoke(this);
                    VerifiedTemplate.Update();
                }
            }
            catch (Exception)
            {
            }

            // Marking the event handled stops the mouse-up from routing on to ancestor elements.
            e.Handled = true;
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Empty or whitespace-only URLs are ignored, so a card without a purchase link does
            // nothing when the basket is clicked.
            if (!string.IsNullOrWhiteSpace(VerifiedTemplate.PurchaseURL))
            {
                Core.cUtils.ShellFile(VerifiedTemplate.PurchaseURL);
            }

            e.Handled = true;
        }
    }
}
