/*
 * Collects company, contact, telephone and email details and requests a demo activation key.
 * CanOkay gates the OK button: all four fields must be non-empty and the email must pass a simple
 * format check, and every field setter re-raises CanOkay. On OK, the handler reads the host name
 * and first address and calls GetDemoKeyFromVaultService. That method fetches a key through
 * RestHelper and builds an Activation, then stores it through WriteData only if its minor flavour
 * matches the running application's. Any failure leads to one path that reruns activation and
 * clears any configuration that was written.
 */
using Garrora.CertificateBuilder.Core.Network;
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;

namespace WelviMex.Views.Other_Views.Registration
{
    public partial class SoftwareActivationWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow, System.ComponentModel.INotifyPropertyChanged
    {
        private string _CompanyName;

        private string _ContactName;

        private string _Telephone;

        private string _Email;

        public string CompanyName
        {
            get
            {
                return this._CompanyName;
            }
            set
            {
                this._CompanyName = value;
                this.OnPropertyChanged("CanOkay");
            }
        }

        public string ContactName
        {
            get
            {
                return this._ContactName;
            }
            set
            {
                this._ContactName = value;
                this.OnPropertyChanged("CanOkay");
            }
        }

        public string Telephone
        {
            get
            {
                return this._Telephone;
            }
            set
            {
                this._Telephone = value;
                this.OnPropertyChanged("CanOkay");
            }
        }

        public string Email
        {
            get
            {
                return this._Email;
            }
            set
            {
                this._Email = value;
                this.OnPropertyChanged("CanOkay");
            }
        }

        public bool CanOkay
        {
            get
            {
                // The IsNullOrEmpty checks run first, so IsEmailValidFormat never receives null
                // and its Trim call cannot meet one.
                return (!string.IsNullOrEmpty(this.CompanyName) && !string.IsNullOrEmpty(this.ContactName) && !string.IsNullOrEmpty(this.Telephone) && !string.IsNullOrEmpty(this.Email) && this.IsEmailValidFormat(this.Email) ? true : false);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public SoftwareActivationWindow()
        {
            base.DataContext = this;

            this.InitializeComponent();
        }

        private bool CheckFlavour(Core.eMinorFlavour flavour)
        {
            // Passed as the flavour check when requesting a key. A key for a different minor
            // flavour is rejected and nothing is written.
            return (flavour == App.ApplicationContainer.ApplicationMinorFlavour);
        }


        private Garrora.Registration.GetAnyDemoKeyResponse GetDemoKeyFromVaultService(string companyName, Core.eMajorFlavour major, Core.eMinorFlavour minor, string contact, string telephone, string email, int licences, string ip, string machineName, Func<Core.eMinorFlavour, bool> demoFlavourCheck)
        {
            string DemoKey = "";
            Garrora.Registration.GetAnyDemoKeyResponse result = new Garrora.Registration.GetAnyDemoKeyResponse
            {
                Sucessful = false
            };
            // Without a flavour check, no request is sent and an unsuccessful result is returned.
            if (demoFlavourCheck == null)
            {
                result.Sucessful = false;
                return result;
            }
            // Exceptions are stored in the result instead of propagating, so callers inspect
            // Sucessful and Exception.
            try
            {
                RestHelper rh = RestHelper.GetInstance(false);
                
                DemoCodeRequest dr = new DemoCodeRequest()
                {
                    CompanyName = CompanyName,
                    Major = major,
                    Minor = minor,
                    Contact = contact,
                    Telephone = telephone,
                    Email = email,
                    Licences = licences,
                    IP = ip,
                    MachineName = machineName
                };

                DemoKey = rh.GetDemoProductKey(dr);

                Core.Licensing.Activation activation = new Core.Licensing.Activation(companyName, DemoKey);
                // If the flavours differ, the result stays unsuccessful with no exception and no
                // key recorded.
                if (demoFlavourCheck(activation.MinorFlavour))
                {
                    this.WriteData(activation, contact, email, telephone);
                    // DidWriteXMLConfig tells the caller that the XML config and settings were
                    // written and must be cleared if a later step fails.
                    result.DidWriteXMLConfig = true;
                    result.DemoKey = DemoKey;
                    result.Sucessful = true;
                }
            }
            catch (Exception e)
            {
                result.Exception = e;
                result.Sucessful = false;
            }
            return result;
        }

        private void WriteData(Core.Licensing.Activation activation, string contact, string email, string tel)
        {
            // The product is written to the XML config file first, then the registration settings
            // are set, and last the activation becomes the current context's activation info.
            Garrora.Utilities.ConfigFile.WriteProductToXMLConfigFile(new Garrora.Utilities.ConfigFile.XMLProduct
            {
                CompanyName = activation.CompanyName,
                ProductCode = activation.ActivationCode
            });
            Garrora.Settings.Registration.CompanyName = activation.CompanyName;
            Garrora.Settings.Registration.Key = activation.ActivationCode;
            Garrora.Settings.Registration.ContactName = contact;
            Garrora.Settings.Registration.Email = email;
            Garrora.Settings.Registration.TelephoneNumber = tel;
            Garrora.TContext.Current.ActivationInfo = activation;
        }

        private void btnOkay_Click(object sender, RoutedEventArgs e)
        {
            Garrora.Registration registration = new Garrora.Registration();
            Garrora.Registration.GetAnyDemoKeyResponse res = null;
            try
            {
                string myName = Dns.GetHostName();
                // Uses the first address the DNS lookup returns. A lookup failure or an empty list
                // throws, and the catch below treats that as a failed request.
                string myIp = Dns.GetHostEntry(myName).AddressList[0].ToString();
                // Always requests 5 licences for the ELLATRA minor flavour.
                res = GetDemoKeyFromVaultService(CompanyName, Core.eMajorFlavour.Garrora_Certificate_Software, Core.eMinorFlavour.ELLATRA, ContactName, Telephone, Email, 5, myIp, myName, CheckFlavour);

                // Any stored tablet licence is cleared once the key request has returned, whether
                // or not it succeeded.
                if (!string.IsNullOrEmpty(Garrora.Settings.Certification.ELLATRA.TabletLicense))
                {
                    Garrora.Settings.Certification.ELLATRA.TabletLicense = null;
                }
                // The window closes only when the result is successful and the key is non-blank. A
                // successful result with a blank key shows neither message and leaves the window
                // open.
                if (!string.IsNullOrWhiteSpace(res.DemoKey) && res.Sucessful)
                {
                    Garrora.Settings.Certification.ELLATRA.ExtendendDemoReuqestLastSent = DateTime.Now;
                    MessageBox.Show("Thankyou, We have received your details and have started the process. We endevour to respond right away but can take upto 24 hours", "Request Received", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    base.Close();
                }
            }
            catch
            {
                // res is still null if the exception came before GetDemoKeyFromVaultService
                // returned, so a new failed result is made and its DidWriteXMLConfig keeps the
                // default false.
                if (res == null)
                {
                    res = new Garrora.Registration.GetAnyDemoKeyResponse();
                }
                res.Sucessful = false;
            }
            // On failure, activation is rerun with an empty code and the last-sent time is reset
            // to DateTime.MinValue. Registration data is removed from the XML config only when
            // this request wrote it.
            if (!res.Sucessful)
            {
                App.Loader.RunActivation("");
                Garrora.Settings.Certification.ELLATRA.ExtendendDemoReuqestLastSent = DateTime.MinValue;
                if (res.DidWriteXMLConfig)
                {
                    registration.ClearXmlConfigRegistrationData();
                }
                MessageBox.Show("Thankyou, We tried to send your details but something went wrong. Please check you internet status and try again", "Request Failed", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private bool IsEmailValidFormat(string emailValue)
        {
            string email = emailValue.Trim();
            int atIndex = email.IndexOf("@");
            int lastDotIndex = email.LastIndexOf(".");
            int spaceIndex = email.IndexOf(" ");
            return atIndex > 0 && lastDotIndex > atIndex && email.Length - 1 > lastDotIndex && spaceIndex == -1;
        }

        private void SendEmail()
        {
            new Garrora.Messaging.SMTP()
            {
                Subject = "Cert Software Extended Trial Request",
                FromAddress = "trial@vendor.example",
                ToAddress = "trialrequests@vendor.example",
                SendAsHTML = true,
                SystemMessage = true,
                Message = GetEmailText()
            }.Send(false, "", "", "");
        }

        /// <summary>
        /// Builds an HTML table with one row per field and wraps the email value in a mailto link.
        /// </summary>
        public string GetEmailText()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.AppendLine("<table>");
            stringBuilder.AppendLine(GetTableRow("Company Name", CompanyName));
            stringBuilder.AppendLine(GetTableRow("Contact", ContactName));
            stringBuilder.AppendLine(GetTableRow("Telephone", Telephone));
            stringBuilder.AppendLine(GetTableRow("Email", string.Format("<a href=\"mailto:{0}\">{0}</a>", Email)));
            stringBuilder.AppendLine("</table>");
            return stringBuilder.ToString();
        }

        private string GetTableRow(string title, string value)
        {
            // Returns one table row: the title in the first cell and the value in the second.
            return string.Format("<tr><td>{0}</td><td>{1}</td></tr>", title, value);
        }

    }
}
