using Garrora.Data;
using Garrora.Data_Migration___Conversion.Certification;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WelviMex.Importing_and_Converting.Data_Migration_Views;

namespace WelviMex.Importing_and_Converting.Models
{
    /// <summary>
    /// The connections the data to convert can be read from: an Access file or a SQL Server
    /// database. OK closes the LoadConnectionWindow showing this model with the chosen one.
    /// </summary>
    public class LoadConnectionModel
    {
        public ObservableCollection<IConnectionSpec> Connections { get; } = new ObservableCollection<IConnectionSpec>()
        {
            new AccessConnectionSpec(),
            new SQLConnectionSpec(false)
        };

        public IConnectionSpec SelectedConnection { get; set; }

        public ICommand OkCommand
        {
            get { return new DelegateCommand(Ok); }
        }

        private void Ok(object parameter)
        {
            if (SelectedConnection == null)
                return;

            // An Access file not yet chosen is browsed for first.
            var access = SelectedConnection as AccessConnectionSpec;
            if (access != null && string.IsNullOrEmpty(access.FilePathOrServer))
                access.BrowseToDBCommand.Execute(null);

            var window = Application.Current.Windows.OfType<LoadConnectionWindow>().FirstOrDefault(w => w.model == this);
            if (window != null)
                window.DialogResult = true;
        }
    }
}
