/*
 * Collects circuit settings from numeric inputs, a format box and a split checkbox, and expands
 * them into a flat list of circuit rows, one row per phase of each circuit, each tagged with a
 * group number. The preview button shows the rows in the bound CircuitPreview collection. The
 * create button builds the rows again and passes them to OnCircuitsCreated subscribers. Each time
 * rows are built, the counts, start number and split flag are stored in static fields that every
 * new instance reads in its constructor, so the control reopens with the last values used; the
 * format text is not kept.
 */
namespace NorvaRo.Controls.SystemWindows
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Garrora.CertificateBuilder.Core.Helpers;
    using System.Windows.Controls;
    using System.Windows;
    using DevExpress.Xpf.Grid;

    /// <summary>
    /// Interaction logic for CircuitDetailsSetupControl.xaml
    /// </summary>
    public partial class CircuitDetailsSetupControl : UserControl
    {
        public delegate void OnCircuitsCreatedHandler(List<AddCirucitModel> circuits);
        /// <summary>
        /// Raised by the create button with CircuitNames itself, which is cleared and refilled on
        /// every click, so a handler that keeps the list sees it change on the next click.
        /// </summary>
        public event OnCircuitsCreatedHandler OnCircuitsCreated;

        private List<AddCirucitModel> CircuitNames { get; set; }
        public ObservableCollection<AddCirucitModel> CircuitPreview { get; set; }

        //We want to be able to save the last value used when circuit dialogue opened
        private static int PhaseLastValue = 3;
        private static int NumberCircuitLastValue = 10;
        private static int CircuitLastStartNumber = 1;
        private static bool LastWasSplit = false;

        public CircuitDetailsSetupControl()
        {
            this.InitializeComponent();

            CircuitNames = new List<AddCirucitModel>();
            this.tbNumCircuits.Value = NumberCircuitLastValue;
            this.tbNumPhase.Value = PhaseLastValue;
            this.tbStartNumber.Value = CircuitLastStartNumber;
            this.chkSplit.IsChecked = LastWasSplit;
            this.CircuitPreview = new ObservableCollection<AddCirucitModel>();
            // The control is its own DataContext so that bindings in its markup resolve against
            // properties such as CircuitPreview.
            this.DataContext = this;
        }

        private void GarroraButton_Click(object sender, RoutedEventArgs e)
        {
            CircuitNames.Clear();
            CircuitNames.AddRange(GeneratePreview());

            OnCircuitsCreated?.Invoke(CircuitNames);
        }

        /// <summary>
        /// Returns default(T), which is 0 for int, when the control has no value; otherwise
        /// converts Value with Convert.ChangeType, which throws if that conversion is not
        /// supported.
        /// </summary>
        private T GetNumericValue<T>(NorvaRo.Controls.GarroraNumericUpDownControl.NumericUpDownControl control)
        {
            T returnValue = default(T);
            if (control.Value != null)
            {
                returnValue = (T)Convert.ChangeType(control.Value, typeof(T));
            }
            return returnValue;
        }

        /// <summary>
        /// Building rows also records the inputs as the next defaults, so a preview alone changes
        /// what a new control opens with. Example: 3 phases, 4 circuits, start 1, format "#L@",
        /// split: circuit 1 gives 1L1 to 1L3 in group 1 and circuit 2 gives 2L1 to 2L3 in group 2.
        /// A blank row follows in group 3, then circuit 3 in group 4 and circuit 4 in group 5, 13
        /// rows in all.
        /// </summary>
        private List<AddCirucitModel> GeneratePreview()
        {
            List<AddCirucitModel> circuits = new List<AddCirucitModel>();

            int phase = this.GetNumericValue<int>(this.tbNumPhase);
            int numCircuits = this.GetNumericValue<int>(this.tbNumCircuits);
            int circuitStartNumber = this.GetNumericValue<int>(this.tbStartNumber);
            string circuitNumberFormat = this.tbFormat.Text;
            bool isSplit = this.chkSplit.IsChecked != null && this.chkSplit.IsChecked.Value;

            int splitIndex = -1;

            if (isSplit)
            {
                // Integer division puts the blank row before the middle circuit: with 5 circuits
                // it comes before index 2, and with a single circuit it comes before the first.
                splitIndex = numCircuits / 2;
            }

            int groupNumber = 1;

            for (int circuitIdx = 0; circuitIdx < numCircuits; circuitIdx++)
            {
                var circuitNum = circuitStartNumber + circuitIdx;

                // The blank row gets a group number of its own, so it never shares a group with a
                // circuit.
                if (isSplit && splitIndex == circuitIdx)
                {
                    circuits.Add(new AddCirucitModel()
                    {
                        CircuitNumber = "",
                        Group = groupNumber
                    });

                    groupNumber++;
                }

                // A phase count of 0 or less adds no rows for this circuit, but the group number
                // still advances below.
                for (int idx = 0; idx < phase; idx++)
                {
                    // Each # becomes the circuit number and each @ the 1-based phase, so "C#-@"
                    // for circuit 7, phase 2 gives "C7-2"; a format with neither gives the same
                    // name on every row.
                    string circuitNumber = circuitNumberFormat.Replace("#", circuitNum.ToString())
                        .Replace("@", (idx + 1).ToString());

                    circuits.Add(new AddCirucitModel()
                    {
                        CircuitNumber = circuitNumber,
                        Group = groupNumber
                    });
                }

                groupNumber++;
            }

            NumberCircuitLastValue = numCircuits;
            PhaseLastValue = phase;
            CircuitLastStartNumber = circuitStartNumber;
            LastWasSplit = isSplit;

            return circuits;
        }

        private void GarroraDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            var circuits = GeneratePreview();

            this.CircuitPreview.Clear();
            foreach (var circuit in circuits)
            {
                this.CircuitPreview.Add(circuit);
            }
        }
    }
}
