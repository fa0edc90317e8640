using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WelviMex.Views.Certificates.Create
{
    /// <summary>
    /// The certificate types as cards, one collapsable group per enabled template pack, with one
    /// card selected at a time. The source decides which badges a card shows: the create window
    /// shows favourites and numbers left; the settings page shows the plain card.
    /// </summary>
    public class CertificateCardsControl : UserControl
    {
        private readonly eCertificateCardSource source;
        private readonly StackPanel pnlGroups = new StackPanel();
        private readonly List<CertificateCard> cards = new List<CertificateCard>();

        /// <summary>
        /// Called with the card clicked (or selected by SelectFirstCard).
        /// </summary>
        public Action<CertificateCard> OnSelectionChanged { get; set; }

        public CertificateCard SelectedCard { get; private set; }

        public CertificateCardsControl(eCertificateCardSource source)
        {
            this.source = source;
            Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = pnlGroups };
            LoadCards();
        }

        private void LoadCards()
        {
            var templates = App.ApplicationContainer.CertificateServices.AllCertificates;
            var packs = TVerifiedTemplatePack.GetList(false);

            foreach (var group in templates.GroupBy(o => o.PackGuid))
            {
                var pack = packs.Find(o => o.PackGuid == group.Key);
                var container = new CollapsableCardContainer(pack?.Client_Title ?? "Certificates");

                foreach (TVerifiedTemplate template in group)
                {
                    var card = new CertificateCard(template)
                    {
                        ShowBasket = false,
                        ShowFavoritesIcon = source == eCertificateCardSource.CreateWindow,
                        ShowNumbersBadge = source == eCertificateCardSource.CreateWindow
                    };
                    card.MouseLeftButtonUp += Card_MouseLeftButtonUp;
                    container.AddCard(card);
                    cards.Add(card);
                }

                container.Sort();
                pnlGroups.Children.Add(container);
            }
        }

        private void Card_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Select(sender as CertificateCard);
        }

        /// <summary>
        /// Selects the top card of the first group; with no cards nothing is selected.
        /// </summary>
        public void SelectFirstCard()
        {
            foreach (CollapsableCardContainer container in pnlGroups.Children)
            {
                var card = container.GetTopCard();
                if (card != null)
                {
                    Select(card);
                    return;
                }
            }
        }

        private void Select(CertificateCard card)
        {
            if (card == null)
                return;

            foreach (var c in cards)
            {
                c.VerifiedTemplate.IsSelected = c == card;
                c.BorderBrush = c == card ? SystemColors.HighlightBrush : Brushes.Transparent;
                c.BorderThickness = new Thickness(c == card ? 2 : 0);
            }

            SelectedCard = card;
            OnSelectionChanged?.Invoke(card);
        }
    }
}
