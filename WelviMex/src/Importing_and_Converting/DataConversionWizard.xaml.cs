/*
 * Lists the offered data kinds as selectable rows, lets the user pick a source connection, and
 * converts the selected kinds from that source into the database the program currently uses. The
 * conversion runs on a BackgroundWorker: it opens both connections, walks the kinds in enum order
 * and, for each, reads every source ID and hands them to ConversionBase.Convert with one lookup
 * dictionary shared by the whole run. Progress comes in through a static ConversionBase event that
 * is hooked only for the run and is marshalled to the label through the Dispatcher. On completion
 * the buttons come back and any error is shown.
 */
using Garrora;
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using Garrora.Data_Migration___Conversion.Certification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using WelviMex.DataConversion;
using WelviMex.Importing_and_Converting.Conversion.Signatures;
using WelviMex.Importing_and_Converting.Data_Migration_Views;
using WelviMex.Importing_and_Converting.Models;

namespace WelviMex.Importing_and_Converting
{
    /// <summary>
    /// Data Migration: picks a source database (LoadConnectionWindow), the kinds of data to bring
    /// over, and runs the matching conversions into the current database.
    /// </summary>
    public partial class DataConversionWizard : GarroraBaseWindow
    {
        /// <summary>
        /// One row of icData; IsSelected starts true, so every offered kind is converted unless the
        /// user unticks it.
        /// </summary>
        public class DataItem
        {
            public eELLATRADataToConvert Data { get; set; }
            public string Description { get; set; }
            public bool IsSelected { get; set; } = true;
        }

        /// <summary>
        /// The kinds with a conversion in this version; signatures and test instruments come
        /// over with the certificates and the address book.
        /// </summary>
        static readonly eELLATRADataToConvert[] Offered =
        {
            eELLATRADataToConvert.AddressBook, eELLATRADataToConvert.DistributionBoardLibary,
            eELLATRADataToConvert.DistributionBoardTemplate, eELLATRADataToConvert.PATCertificates,
            eELLATRADataToConvert.Reminders
        };

        /// <summary>
        /// Null until the connection dialog returns OK; btnConnection_Click enables btnConvert only
        /// when it is set.
        /// </summary>
        IConnectionSpec source;
        List<DataItem> items;
        BackgroundWorker bgConverter;

        public DataConversionWizard()
        {
            InitializeComponent();

            // Enum values come in declaration order and are only filtered by Offered, so the row
            // order follows the enum, not the Offered array.
            items = Enum.GetValues(typeof(eELLATRADataToConvert)).Cast<eELLATRADataToConvert>()
                .Where(d => Offered.Contains(d))
                .Select(d => new DataItem() { Data = d, Description = DescriptionOf(d) }).ToList();
            icData.ItemsSource = items;

            bgConverter = new BackgroundWorker();
            bgConverter.DoWork += BgConverter_DoWork;
            bgConverter.RunWorkerCompleted += BgConverter_RunWorkerCompleted;
        }

        static string DescriptionOf(eELLATRADataToConvert d)
        {
            // Takes the DescriptionAttribute on the enum field and falls back to the value's name
            // when there is none.
            var attribute = typeof(eELLATRADataToConvert).GetField(d.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attribute != null ? attribute.Description : d.ToString();
        }

        private void btnConnection_Click(object sender, RoutedEventArgs e)
        {
            var window = new LoadConnectionWindow();
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as cancel.
            if (window.ShowDialog() == true)
            {
                source = window.model.SelectedConnection;
                // Only a ConnectionSpecBase has FilePathOrServer; any other spec leaves the box
                // empty.
                tbConnection.Text = (source as ConnectionSpecBase)?.FilePathOrServer;
                btnConvert.IsEnabled = source != null;
            }
        }

        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons stay off until RunWorkerCompleted, so RunWorkerAsync can't be called
            // again while busy (it would throw) and source can't change mid-run.
            btnConvert.IsEnabled = false;
            btnConnection.IsEnabled = false;
            // The selected kinds are copied into a list on the UI thread, so the worker never
            // reads the bound rows.
            bgConverter.RunWorkerAsync(items.Where(i => i.IsSelected).Select(i => i.Data).ToList());
        }

        private void BgConverter_DoWork(object sender, DoWorkEventArgs e)
        {
            var selected = (List<eELLATRADataToConvert>)e.Argument;
            // The destination is rebuilt from the program's current database settings, not from
            // anything chosen in this window.
            var destination = CurrentConnection();
            // Created fresh for each run and passed to every conversion, so entries added by one
            // conversion are seen by those after it but never by a later run.
            var lookup = new Dictionary<string, Dictionary<int, IDGroupingItemBase>>();
            // Formats each progress report as the Name of t, then the count, e.g. 3 and 120 give
            // "X: 3 of 120" for a t named X.
            ConversionBase.DataImportedHandler progress = (t, number, total) => SetMessage($"{t.Name}: {number} of {total}");
            // The event is static, so the handler is removed in finally; otherwise a failed run
            // would leave it hooked and each run would add another.
            ConversionBase.DataImportedStatic += progress;
            try
            {
                // Both connections are disposed when the loop ends or throws; an exception then
                // reaches RunWorkerCompleted as e.Error.
                using (DbConnection src = SignatureHelper.SetUpConnection(source))
                using (DbConnection dst = SignatureHelper.SetUpConnection(destination))
                {
                    src.Open();
                    dst.Open();
                    // The address book goes first: the later conversions look its new IDs up.
                    foreach (var data in selected.OrderBy(d => d))
                    {
                        // Only these five kinds have cases; a kind outside them would be skipped
                        // silently.
                        switch (data)
                        {
                            case eELLATRADataToConvert.AddressBook:
                                // The nine address-book conversions run one after another on the
                                // same lookup and connections, each after the previous has
                                // finished.
                                Run<CompanyConversion>(destination, lookup, dst, src);
                                Run<CompanyAddressConversion>(destination, lookup, dst, src);
                                Run<SiteAddressConversion>(destination, lookup, dst, src);
                                Run<CompanyAddressTelephoneConversion>(destination, lookup, dst, src);
                                Run<CompanyAddressFaxConversion>(destination, lookup, dst, src);
                                Run<CompanyAddressEmailConversion>(destination, lookup, dst, src);
                                Run<CompanyContactConversion>(destination, lookup, dst, src);
                                Run<CompanyContactLinkConversion>(destination, lookup, dst, src);
                                Run<CompanyNotes>(destination, lookup, dst, src);
                                break;
                            case eELLATRADataToConvert.DistributionBoardLibary:
                                Run<DistributionBoardsConversion>(destination, lookup, dst, src);
                                break;
                            case eELLATRADataToConvert.DistributionBoardTemplate:
                                Run<DistributionBoardsTemplatesConversion>(destination, lookup, dst, src);
                                break;
                            case eELLATRADataToConvert.PATCertificates:
                                Run<PATCertificatesMainConversion>(destination, lookup, dst, src);
                                break;
                            case eELLATRADataToConvert.Reminders:
                                Run<ReminderConversion>(destination, lookup, dst, src);
                                break;
                        }
                    }
                }
            }
            finally
            {
                ConversionBase.DataImportedStatic -= progress;
            }
        }

        /// <summary>
        /// Converts every row of the conversion's source table.
        /// </summary>
        void Run<T>(IConnectionSpec destination, Dictionary<string, Dictionary<int, IDGroupingItemBase>> lookup, DbConnection dst, DbConnection src) where T : ConversionBase, new()
        {
            // Gathers every ID first; new T() is made only to read its SourceTable, whose name is
            // bracketed in the query.
            var ids = new List<int>();
            // The reader is closed before Convert runs, since the conversion reuses src and some
            // providers refuse a new command while a reader is open.
            using (var command = src.CreateCommand())
            {
                command.CommandText = "SELECT ID FROM [" + new T().SourceTable + "]";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        ids.Add(Convert.ToInt32(reader[0]));
                }
            }
            // Passes the specs of both ends as well as the open connections.
            ConversionBase.Convert<T>(source, destination, lookup, dst, src, ids);
        }

        static IConnectionSpec CurrentConnection()
        {
            var config = TContext.Current.DbConfig;
            // Any database type other than Access is treated as SQL Server, using the configured
            // server, database and credentials.
            if (config.DatabaseType == Core.eDatabaseType.Access)
                return new AccessConnectionSpec() { FilePathOrServer = config.FileLoc };

            return new SQLConnectionSpec(new ConnectionDetails()
            {
                ConnectionType = eConnectionType.SQL,
                FilePathOrServer = config.Server,
                Database = config.DbName,
                UserName = config.User,
                Password = config.Password,
            });
        }

        void SetMessage(string message)
        {
            // Runs on the worker thread; Invoke blocks it until the label has been set on the UI
            // thread.
            Dispatcher.Invoke(() => lbMessage.Content = message);
        }

        /// <summary>
        /// Raised on the UI thread. On error the label keeps the last progress message; either way
        /// both buttons come back and source is kept, so the migration can be run again.
        /// </summary>
        private void BgConverter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "Migration Error", MessageBoxButton.OK, MessageBoxImage.Error);
            else
                lbMessage.Content = "Done";
            btnConvert.IsEnabled = true;
            btnConnection.IsEnabled = true;
        }
    }
}
