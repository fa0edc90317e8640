using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ElectricalDesigner.Core;
using ElectricalDesigner.Core.Project;
using Garrora;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using Garrora.Printing.PrintPreview;
using NorvaRo.Helpers;
using Xunit;

namespace ElectricalDesigner.Tests
{
    /// <summary>
    /// The designer started on its own (Program.Main), on a database of the SQL Server stand-in
    /// (127.0.0.1, port $GARRORA_SQL_PORT, started by tools/test) named by config.xml beside it.
    /// </summary>
    public class DesignerStartTests
    {
        [Fact]
        public void StartedAloneItOpensTheMainWindowWithTheLibraryOfItsDatabase()
        {
            string port = Environment.GetEnvironmentVariable("GARRORA_SQL_PORT") ?? "14330";
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml");
            string shipped = File.Exists(config) ? File.ReadAllText(config) : null;
            File.WriteAllText(config, "<GarroraConfig><Connections><Connection Name=\"Designer\"><DatabaseType>SQLServer</DatabaseType>" +
                "<User>sa</User><Password>stand-in</Password><Database>Designer" + Guid.NewGuid().ToString("N").Substring(0, 8) + "</Database>" +
                "<Server>127.0.0.1," + port + "</Server></Connection></Connections></GarroraConfig>");
            try
            {
                // The database made and a project saved in its library beforehand, as TfrmMain saves it.
                TDbConfig.LoadConfig(true);
                TContext.Current.DbConfig.CurrentConnectionSpec = "Designer";
                Assert.Equal(global::Core.Db.Errors.NoErrors, Db.CreateDb(eDatabaseTypeRequired.StandardApplication, global::Core.eMajorFlavour.NoFlavour,
                    global::Core.eMinorFlavour.NoFlavour, "Designer", "sa", "stand-in", false, true, false, false, null));
                TConst.GARRORA4_INIT_RUN = true;
                TAuxiliaryData saved = new TAuxiliaryData()
                {
                    Description = "Unit 4 boards",
                    DataType = TAuxiliaryData.eAuxiliaryDataType.DistributionBoardElectricalDesigner,
                    Data = ASCIIEncoding.ASCII.GetString(new Project() { Title = "Unit 4 boards" }.Save())
                };
                saved.Add();
                saved.Update();
                TConst.GARRORA4_INIT_RUN = false;

                Thread ui = new Thread(() => Program.Main(new string[0])) { IsBackground = true };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();

                // The start shows the main window and, over it, the library to open from.
                TfrmOpenLibraryItem library = WaitFor<TfrmOpenLibraryItem>();
                TfrmMain main = Application.OpenForms.OfType<TfrmMain>().FirstOrDefault();
                string[] listed = (string[])library.Invoke(new Func<string[]>(() =>
                    library.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray()));
                bool mainShown = main != null && (bool)main.Invoke(new Func<bool>(() => main.Visible));
                library.Invoke(new Action(() =>
                {
                    library.Controls.OfType<ListView>().Single().Items[0].Selected = true;
                    library.DialogResult = DialogResult.OK;
                }));
                // Once its start is over, with the toolbox shown, its seat is one of the certificate program's edition.
                TfrmToolBox toolbox = WaitFor<TfrmToolBox>();
                int seats = (int)main.Invoke(new Func<int>(() => TLicence.InUse(global::Core.eMajorFlavour.CertMatePlus,
                    AppFlavourHelper.MinorFlavourFromHashFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flavour.hash")).MinorFlavour, false)));

                // A new project, untitled, printed to the preview, then saved: a new library row.
                Assert.True(Click(main, "btnNew").WaitOne(30000));
                Project second = Member<Project>(main, "_p");
                second.Model.ProjectSupplies.Add(new MainSupply());
                ManualResetEvent printed = Click(main, "singlePageToolStripMenuItem");
                TfrmPrintPreview preview = WaitFor<TfrmPrintPreview>();
                for (int i = 0; i < 600 && !Member<bool>(preview, "CanFormClose"); i++)
                    Thread.Sleep(100);
                string pages = (string)preview.Invoke(new Func<string>(() => preview.PageCount));
                // Its PDF, saved where the user names it.
                string pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
                ManualResetEvent written = Click(preview, "btnPDF");
                Form saveAs = WaitFor<Form>(f => f.Text == "Save As");
                saveAs.Invoke(new Action(() =>
                {
                    Controls(saveAs).OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = pdf;
                    Controls(saveAs).OfType<Button>().Single(b => b.Text == "Save").PerformClick();
                }));
                Form view = WaitFor<Form>(f => f.Text == "View");
                view.Invoke(new Action(() => view.Close()));
                Assert.True(written.WaitOne(30000));
                preview.Invoke(new Action(() => preview.Close()));
                Assert.True(printed.WaitOne(30000));
                ((MainSupply)second.Model.ProjectSupplies[0]).Description = "Supply to Café";
                second.Title = "Unit 5";
                ManualResetEvent stored = Click(main, "btnSave");
                Form message = WaitFor<Form>(f => f.Text == "Save");
                message.Invoke(new Action(() => message.Close()));
                Assert.True(stored.WaitOne(30000));

                toolbox.Invoke(new Action(() => main?.Close()));
                Assert.True(ui.Join(30000));

                Assert.True(mainShown);
                Assert.Equal(new[] { "Unit 4 boards" }, listed);
                Assert.True(TConst.GARRORA4_INIT_RUN);
                Assert.Equal(1, seats);
                Assert.Equal("of 1", pages);
                Assert.True(new FileInfo(pdf).Length > 0);
                File.Delete(pdf);
                Assert.Equal(new[] { "Unit 4 boards", "Unit 5" }, TAuxiliaryData.GetList_NODATA(TfrmOpenLibraryItem.LibraryTypes).Select(d => d.Description).OrderBy(d => d));
                Assert.Contains("Supply to Café", TAuxiliaryData.GetList(TAuxiliaryData.eAuxiliaryDataType.DistributionBoardElectricalDesigner).Single(d => d.Description == "Unit 5").Data);
            }
            finally
            {
                if (shipped == null)
                    File.Delete(config);
                else
                    File.WriteAllText(config, shipped);
            }
        }

        /// <summary>
        /// A private member of the program's form, as its own handlers read it.
        /// </summary>
        private static T Member<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>
        /// Every control on a form, nested ones included.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        /// <summary>
        /// Clicks a tool of the program's form on the form's thread; set once the click's handler
        /// has returned.
        /// </summary>
        private static ManualResetEvent Click(Form form, string name)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            form.BeginInvoke(new Action(() => { Member<ToolStripItem>(form, name).PerformClick(); done.Set(); }));
            return done;
        }

        /// <summary>
        /// The open form of type T (that matches), once the program shows it; what is shown instead
        /// (a message box) fails the test with its title.
        /// </summary>
        private static T WaitFor<T>(Func<T, bool> match = null) where T : Form
        {
            for (int i = 0; i < 1200; i++)
            {
                try
                {
                    T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => match == null || match(f));
                    if (form != null && form.IsHandleCreated && form.Visible)
                        return form;
                }
                catch (InvalidOperationException)
                {
                    // the list of open forms changed while it was read
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException(typeof(T).Name + " not shown; open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " \"" + f.Text + "\"")));
        }
    }
}
