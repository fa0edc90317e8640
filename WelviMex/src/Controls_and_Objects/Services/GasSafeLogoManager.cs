namespace WelviMex.Controls_and_Objects.Services
{
    /// <summary>
    /// The Gas Safe logo printed on certificates of a registered company (the document the Gas
    /// Safe logo binder reads).
    /// </summary>
    public class GasSafeLogoManager : LogoManager
    {
        public override string LogoLabelTitle => "Gas Safe Logo";

        protected override int LogoDocumentID
        {
            get { return Garrora.Settings.Certification.Common.GasSafeLogoDocumentIDPointer; }
            set { Garrora.Settings.Certification.Common.GasSafeLogoDocumentIDPointer = value; }
        }
    }
}
