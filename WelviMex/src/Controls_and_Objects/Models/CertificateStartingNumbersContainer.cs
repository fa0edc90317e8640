using Garrora;
using Garrora.Data;
using System.Collections.Generic;
using System.ComponentModel;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// The starting number of one certificate type. A starting number is kept as an unused
    /// number row marked IsStartingNumber, so the next certificate of the type takes it and the
    /// ones after count on from it.
    /// </summary>
    public class CertificateStartingNumbersContainer : INotifyPropertyChanged
    {
        private int _StartingNumber;
        private int loadedNumber;

        public string SchemaGUID { get; private set; }
        public string ShortCode { get; private set; }
        public string Description { get; private set; }

        public int StartingNumber
        {
            get { return _StartingNumber; }
            set
            {
                _StartingNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StartingNumber)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CertificateStartingNumbersContainer(TVerifiedTemplate template)
        {
            SchemaGUID = template.SchemaGUID;
            ShortCode = template.ShortCode;
            Description = template.Description;
            loadedNumber = TCertificateNumber.GetStartNumber(SchemaGUID);
            _StartingNumber = loadedNumber;
        }

        /// <summary>
        /// One container per certificate type the program lists.
        /// </summary>
        public static List<CertificateStartingNumbersContainer> GetStartingNumbers()
        {
            var list = new List<CertificateStartingNumbersContainer>();
            foreach (var template in App.ApplicationContainer.CertificateServices.AllCertificates)
            {
                list.Add(new CertificateStartingNumbersContainer(template));
            }
            return list;
        }

        /// <summary>
        /// Stores a changed starting number; a number the type already holds is left as it is.
        /// </summary>
        public void SaveSetNumbers()
        {
            if (StartingNumber == loadedNumber || StartingNumber < 1)
                return;

            if (TCertificateNumber.IsNumberInUse(SchemaGUID, StartingNumber).Item1 == 0)
            {
                var number = new TCertificateNumber
                {
                    Number = StartingNumber,
                    Used = false,
                    IsStartingNumber = true,
                    SchemaGUID = SchemaGUID,
                    TypeCode = ShortCode,
                    Flavour = TContext.Current.ApplicationFlavour.Minor
                };
                number.Add();
                number.SetSomethingChanged();
                number.Update();
            }

            loadedNumber = StartingNumber;
        }
    }
}
