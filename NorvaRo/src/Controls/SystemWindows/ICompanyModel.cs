/*
 * Describes a change-notifying model for entering a person or a company together with address
 * lines, a contact and a site description. It also carries margins and label visibility that a
 * view can bind to. IsPerson can be set, while IsNotPerson and CompanyIsEnabled are read-only.
 * IsValid, AddAddress and AddContact report their outcome as a bool, and LoadedOK is a flag that
 * can be both read and set.
 */
using System.Windows;
using System.ComponentModel;

namespace NorvaRo.Controls.SystemWindows
{
    public interface ICompanyModel : INotifyPropertyChanged
    {
        string WindowTitle { get; }
        Visibility DescriptionLabelsVisible { get; set; }
        Thickness BlockMargin { get; set; }
        Thickness PanelMargin { get; set; }
        Thickness PanelMarginHoz { get; set; }
        bool CompanyIsEnabled { get; }
        bool IsPerson { get; set; }
        bool IsNotPerson { get; }
        string Title { get; set; }
        string FirstName { get; set; }
        string Surname { get; set; }
        string CompanyName { get; set; }
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string AddressLine3 { get; set; }
        string AddressTown { get; set; }
        string AddressCounty { get; set; }
        string AddressPostCode { get; set; }
        string ContactName { get; set; }
        string ContactTel { get; set; }
        string SiteDescription { get; set; }
        bool CompanyTypeVisible { get; }
        bool IsValid();
        bool AddAddress();
        bool AddContact();
        bool LoadedOK { get; set; }
    }
}
