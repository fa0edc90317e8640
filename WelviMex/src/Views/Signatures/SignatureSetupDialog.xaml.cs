/*
 * Backs a signature setup view by wrapping a SignaturePad supplied at construction, forwarding pen
 * colour and thickness to it and redrawing it after each change. The constructor loads the current
 * user's own signature, the colleagues it can be shared with, and the contacts whose signatures
 * are shared with the user. Each colleague is wrapped in a ContactSelectionContainer whose
 * Selected flag mirrors whether a SignatureToUser TLinker exists from the user to that contact.
 * Toggling Selected creates or deletes that linker straight away, so the checkbox state and the
 * link records stay in step.
 */
using Garrora;
using Garrora.Data;
using NorvaRo.Controls;
using NorvaRo.Signatures;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Core;

namespace WelviMex.Views.Signatures
{
    public class SignatureSetupModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for HasSignatureChanged.
        /// </summary>
        private bool _HasSigChanged;

        public TSignature UserSignature { get; set; }

        /// <summary>
        /// Only filled when GARRORA4_INIT_RUN is set and the owner company ID is above -1;
        /// otherwise it stays null.
        /// </summary>
        public List<ContactSelectionContainer> SharedWithContacts { get; set; }
        public ObservableCollection<SharedContactContainer> SharedWithMeContacts { get; set; }

        /// <summary>
        /// Null when the parameterless constructor is used, in which case the pen properties fall
        /// back to defaults.
        /// </summary>
        public SignaturePad SignaturePadInstance { get; private set; }

        /// <summary>
        /// The list runs from the thinnest pen to the thickest and is built once in the
        /// constructor.
        /// </summary>
        public List<SignaturePad.ePenThickness> PenThickensses { get; set; }

        /// <summary>
        /// With no pad, the getter reports black and the setter drops the value, since there is
        /// nowhere to store it.
        /// </summary>
        public Color PenColour
        {
            get
            {
                if (SignaturePadInstance != null)
                {
                    return SignaturePadInstance.PenColour;
                }

                return Color.FromRgb(0, 0, 0);
            }
            set
            {
                if (SignaturePadInstance != null)
                {
                    SignaturePadInstance.PenColour = value;
                }

                // Redraw so the new colour shows without waiting for another stroke.
                RaiseDrawInternal();
            }
        }

        /// <summary>
        /// With no pad, the getter reports Biro and the setter drops the value.
        /// </summary>
        public SignaturePad.ePenThickness PenThickness
        {
            get
            {
                if (SignaturePadInstance != null)
                {
                    return SignaturePadInstance.PenThickness;
                }

                return SignaturePad.ePenThickness.Biro;
            }
            set
            {
                if (SignaturePadInstance != null)
                {
                    SignaturePadInstance.PenThickness = value;
                }

                RaiseDrawInternal();
            }
        }

        /// <summary>
        /// InvalidateVisual makes WPF render the pad again; without a pad this does nothing.
        /// </summary>
        private void RaiseDrawInternal()
        {
            if (SignaturePadInstance != null)
            {
                SignaturePadInstance.InvalidateVisual();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool HasSignatureChanged
        {
            get { return _HasSigChanged; }
            set
            {
                // Notifies only on a real change, so setting the same value again raises no event.
                if (_HasSigChanged != value)
                {
                    _HasSigChanged = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasSignatureChanged)));
                }
            }
        }

        public bool isSetupValid { get; set; } = true;

        public SignatureSetupModel(SignaturePad pad)
        {
            SignaturePadInstance = pad;

            PenThickensses = new List<SignaturePad.ePenThickness>() {
                 SignaturePad.ePenThickness.Fine
                ,SignaturePad.ePenThickness.Biro
                ,SignaturePad.ePenThickness.Feltip
                ,SignaturePad.ePenThickness.Marker
            };

            // The user's own signature is loaded before the contact lists are built.
            UserSignature = TSignature.GetSignatureForContact(TContext.Current.UserInfo.User.Contact.ID);

            LoadContacts();

            LoadSignaturesSharedWithMe();
        }

        private void LoadSignaturesSharedWithMe()
        {
            if (TConst.GARRORA4_INIT_RUN)
            {
                var eoc = new TOwnerCompany();
                if (eoc != null)
                {
                    var s = eoc.ID;
                }
            }

            // -1 stands for "no logged-in user" and is what gets passed to the signature lookup in
            // that case.
            int userContactId = -1;
            if(TContext.Current.UserInfo != null && TContext.Current.UserInfo.User != null)
            {
                userContactId = TContext.Current.UserInfo.User.ContactID;
            }

            var signatures = TSignature.GetAccesibleSignaturesWithImageData(userContactId);
            SharedWithMeContacts = new ObservableCollection<SharedContactContainer>();

            foreach (var s in signatures)
            {
                // Keeps only signatures attached to contacts and skips the user's own, so a
                // signature whose ForeignID equals userContactId never appears in this list.
                if (s.ForeignTable == TContact.DatabaseTableName && s.ForeignID != userContactId)
                {
                    var c = new TContact(s.ForeignID, TBase.eReadOptions.Archived);
                    if (c != null)
                    {
                        var sc = new SharedContactContainer(c, userContactId);
                        SharedWithMeContacts.Add(sc);
                    }
                }
            }


        }

        /// <summary>
        /// Leaves the pad and every list null.
        /// </summary>
        public SignatureSetupModel()
        {

        }

        private void LoadContacts()
        {
            if (TConst.GARRORA4_INIT_RUN)
            {
                var eoc = new TOwnerCompany();
                List<TContact> theList = null;

                try
                {
                    if (eoc != null && eoc.ID > -1)
                    {
                        int contactId = -1;

                        if (TContext.Current.UserInfo != null && TContext.Current.UserInfo.User != null)
                        {
                            contactId = TContext.Current.UserInfo.User.ContactID;
                        }

                        // Keeps contacts that have a user account which may log in and is still
                        // employed.
                        theList = eoc.Contacts.FindAll(o => o.User != null && o.User.AllowLogin && o.User.Contact.NoLongerEmployed == false);
                        SharedWithContacts = new List<ContactSelectionContainer>();

                        for (int i = 0; i < theList.Count; i++)
                        {
                            // exclude self
                            if (theList[i].ID != contactId)
                            {
                                var csc = new ContactSelectionContainer(theList[i], contactId);
                                SharedWithContacts.Add(csc);
                            }
                        }

                    }
                }
                finally
                {
                    // Runs even if the filter throws and empties the temporary filtered list.
                    theList?.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Wraps one contact in a selectable row, where selection is backed by a SignatureToUser link
    /// from the logged-in contact to this one.
    /// </summary>
    public class ContactSelectionContainer : INotifyPropertyChanged
    {
        private bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public TContact Contact { get; private set; }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // The field is stored before ToogleSelection runs; the notification is raised on
                // every set, even when the value has not changed.
                this._selected = value;
                ToogleSelection(value);
                this.RaisePropertyChanged(nameof(Selected));
            }
        }

        TLinker Linker { get; set; }

        public string ContactName { get { return Contact.FullNameWithoutSalutation; } }

        int CurrentLoggedInContactID { get; set; }


        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ContactSelectionContainer(TContact c, int currentLoggedInContactID)
        {
            Contact = c;
            CurrentLoggedInContactID = currentLoggedInContactID;

            // An existing link from the logged-in contact to this contact decides the initial
            // selection.
            Linker = TLinker.GetLinker(TContact.DatabaseTableName, currentLoggedInContactID, TContact.DatabaseTableName, c.ID, TLinker.eLinkReason.SignatureToUser);
            // Set through the field so that no link is created and no change notification fires
            // during construction.
            _selected = Linker != null; 
        }


        /// <summary>
        /// Selecting a contact with no linker creates a new one, and deselecting one that has a
        /// linker calls Delete and drops it. Repeating the current state does nothing: for example,
        /// unchecking a contact that was linked at load deletes its link, and unchecking it again
        /// has no effect.
        /// </summary>
        private void ToogleSelection(bool selected)
        {

            if (selected)
            {
                if (Linker == null)
                {
                    Linker = new TLinker(TContact.DatabaseTableName, CurrentLoggedInContactID, TContact.DatabaseTableName, this.Contact.ID, TLinker.eLinkReason.SignatureToUser);
                    _selected = true;
                }
            }
            else
            {
                if (Linker != null)
                {
                    Linker.Delete();
                    Linker = null;
                    _selected = false;
                }
            }


        }



    }







}
