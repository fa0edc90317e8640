namespace WelviMex.Controls_and_Objects.Services
{
    /// <summary>
    /// The company logo printed on certificates (the document the company logo binder reads).
    /// </summary>
    public class CompanyLogoManager : LogoManager
    {
        public override string LogoLabelTitle => "Company Logo";

        protected override int LogoDocumentID
        {
            get { return Garrora.Settings.Certification.Common.CompanyLogoDocumentIDPointer; }
            set { Garrora.Settings.Certification.Common.CompanyLogoDocumentIDPointer = value; }
        }
    }
}
