/*
 * Seven address book tab values numbered zero to six, with Details as the default.
 */
using WelviMex.Controls_and_Objects.Models;
using Garrora.Data;
using WelviMex.Controls_and_Objects;
using System.Windows;
using WelviMex.Models;
using Garrora.Search;

namespace WelviMex.Views
{
    public enum eAddressBookTabs { Details, Notes, Certificates, SiteAddresses, Contacts, Documents, Equipment }
}
