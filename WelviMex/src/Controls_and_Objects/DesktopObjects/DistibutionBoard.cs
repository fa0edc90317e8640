using Garrora.CertificateBuilder.Core.CertificateCore;
using System.Collections.Generic;
using WelviMex.Views.DBDesigner;

namespace WelviMex.Controls_and_Objects.DesktopObjects
{
    /// <summary>
    /// A distribution board of the designer: a "DistributionBoards" row of the board map (ID,
    /// Designation, X, Y and its "CircuitDetails" rows), read and written through the row itself.
    /// </summary>
    public class DistibutionBoard
    {
        public delegate void CircuitConnectorMouseDownHandler(Circuit c, DBCircuitConnector visual);

        /// <summary>
        /// A circuit's connector was pressed: the designer canvas starts drawing a supply link from it.
        /// </summary>
        public event CircuitConnectorMouseDownHandler CircuitConnectorMouseDown;

        public GarroraListRow BackingData { get; private set; }

        /// <summary>
        /// The canvas that draws this board.
        /// </summary>
        public DBCanvas Canvas { get; private set; }

        public List<Circuit> Circuits { get; private set; } = new List<Circuit>();

        public DistibutionBoard(GarroraListRow row, DBCanvas canvas)
        {
            this.BackingData = row;
            this.Canvas = canvas;
            List<GarroraListRow> circuits = row.GetPropertyValue("CircuitDetails") as List<GarroraListRow>;
            if (circuits != null)
            {
                foreach (GarroraListRow c in circuits)
                {
                    Circuits.Add(new Circuit(c, this));
                }
            }
        }

        public int ID { get { return RowValues.ToInt(BackingData.GetPropertyValue("ID")); } }

        public string BoardName
        {
            get { return BackingData.GetPropertyValue("Designation")?.ToString(); }
            set { BackingData.SetPropertyValue("Designation", value, false); }
        }

        /// <summary>
        /// The board's left on the designer canvas, kept on the row (as GarroraListRowFormatter
        /// writes it) so that it is saved with the map.
        /// </summary>
        public double X
        {
            get { return RowValues.ToInt(BackingData.GetPropertyValue("X")); }
            set { RowValues.Set(BackingData, "X", (int)System.Math.Round(value)); }
        }

        public double Y
        {
            get { return RowValues.ToInt(BackingData.GetPropertyValue("Y")); }
            set { RowValues.Set(BackingData, "Y", (int)System.Math.Round(value)); }
        }

        internal void RaiseCircuitConnectorMouseDown(Circuit c, DBCircuitConnector visual)
        {
            CircuitConnectorMouseDown?.Invoke(c, visual);
        }
    }

    /// <summary>
    /// A circuit of a board: one "CircuitDetails" row.
    /// </summary>
    public class Circuit
    {
        public GarroraListRow BackingData { get; private set; }

        public DistibutionBoard Board { get; private set; }

        /// <summary>
        /// The link being drawn or drawn from this circuit.
        /// </summary>
        public Connector Connector { get; set; }

        public Circuit(GarroraListRow row, DistibutionBoard board)
        {
            this.BackingData = row;
            this.Board = board;
        }

        public int ID { get { return RowValues.ToInt(BackingData.GetPropertyValue("ID")); } }

        public string CircuitNumber { get { return BackingData.GetPropertyValue("CircuitNumber")?.ToString(); } }

        public string CircuitDesignation
        {
            get { return BackingData.GetPropertyValue("CircuitDesignation")?.ToString(); }
            set { RowValues.Set(BackingData, "CircuitDesignation", value); }
        }

        /// <summary>
        /// The ID of the board this circuit supplies (0: none), under the row name that
        /// GarroraListRowFormatter gives it.
        /// </summary>
        public int SupplyDBID
        {
            get { return RowValues.ToInt(BackingData.GetPropertyValue("DBSupplyID")); }
            set { RowValues.Set(BackingData, "DBSupplyID", value); }
        }
    }

    /// <summary>
    /// A supply link that starts at a circuit.
    /// </summary>
    public class Connector
    {
        public Circuit Origin { get; set; }
    }

    internal static class RowValues
    {
        public static int ToInt(object value)
        {
            double d;
            return value != null && double.TryParse(value.ToString(), out d) ? (int)d : 0;
        }

        /// <summary>
        /// Sets a row value, adding the property when the row (built from an older type) lacks it.
        /// </summary>
        public static void Set(GarroraListRow row, string name, object value)
        {
            if (!row.HasProperty(name))
            {
                row.RowProperties.Add(new GarroraProperty(name, value));
            }
            else
            {
                row.SetPropertyValue(name, value, false);
            }
        }
    }
}
