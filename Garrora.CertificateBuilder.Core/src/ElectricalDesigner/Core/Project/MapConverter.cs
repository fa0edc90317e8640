/*
 * Converts between drawing nodes and certificate map rows. BoardFromRow reads one board row and
 * its circuit rows into a board with circuit children. The FedFromDBID and FedFromCDID links are
 * left to ProjectModel.LoadFromJson. ToRows goes the other way for every board of a project: it
 * first gives boards and circuits without IDs new ones, then reuses matching existing rows so
 * properties the drawing does not hold survive. Other rows are made fresh from the certificate's
 * types, or from a fixed list of property names.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using System;
using System.Collections.Generic;

namespace ElectricalDesigner.Core.Project
{
    /// <summary>
    /// Moves boards and circuits between the drawing and the "DistributionBoards" rows of a
    /// certificate map (board rows holding "CircuitDetails" rows).
    /// </summary>
    internal static class MapConverter
    {
        /// <summary>
        /// Name of the board row property that holds the list of circuit rows.
        /// </summary>
        public const string CIRCUITS_PROPERTY = "CircuitDetails";

        public static int ToInt(object value)
        {
            int i;
            // Missing or non-integer values give 0, which this code treats as "no ID": "12" gives
            // 12, while "1.5" or null gives 0.
            return value != null && int.TryParse(value.ToString(), out i) ? i : 0;
        }

        private static string Text(GarroraListRow row, string name)
        {
            // Null when the stored value is null, otherwise its text.
            return row.GetPropertyValue(name)?.ToString();
        }

        public static DistributionBoard BoardFromRow(GarroraListRow row)
        {
            DistributionBoard board = new DistributionBoard()
            {
                ID = ToInt(row.GetPropertyValue("ID")),
                Designation = Text(row, "Designation"),
                Location = Text(row, "Location"),
                FedFrom = Text(row, "SupplyToDB"),
                NoOfPhases = Text(row, "NoOfPhases"),
                Rating = Text(row, "Rating"),
                NominalVoltage = Text(row, "NominalVoltage")
            };
            // A missing property, or a value of any other type, leaves the board without circuits.
            List<GarroraListRow> circuits = row.GetPropertyValue(CIRCUITS_PROPERTY) as List<GarroraListRow>;
            if (circuits != null)
            {
                foreach (GarroraListRow c in circuits)
                {
                    // Circuits are added in row order, so the board's child order follows the
                    // list.
                    board.AddChild(new Circuit()
                    {
                        ID = ToInt(c.GetPropertyValue("ID")),
                        Number = Text(c, "CircuitNumber"),
                        Description = Text(c, "CircuitDesignation"),
                        CircuitType = Text(c, "CircuitType"),
                        TypeOfWiring = Text(c, "TypeOfWiring"),
                        RatedCurrent = Text(c, "Rating"),
                        Group = ToInt(c.GetPropertyValue("Group"))
                    });
                }
            }
            return board;
        }

        private static GarroraListRow NewRow(Certificate cert, string typeName, params string[] names)
        {
            // With a null certificate or no type of that name, the row is built from the given
            // names instead.
            CertificateType type = cert?.Types.Find(o => o.TypeName == typeName);
            if (type != null)
            {
                return Certificate.PopulateMapFromType(type);
            }
            GarroraListRow row = new GarroraListRow();
            foreach (string name in names)
            {
                // Every property starts as empty text except the circuits list, which starts as an
                // empty list so later reads of it as a list succeed.
                row.RowProperties.Add(new GarroraProperty(name, name == CIRCUITS_PROPERTY ? (object)new List<GarroraListRow>() : ""));
            }
            return row;
        }

        private static void Set(GarroraListRow row, string name, object value)
        {
            row.SetPropertyValue(name, value, false);
        }

        /// <summary>
        /// The board rows for every board of the project: an existing row with the board's ID is
        /// updated in place (keeping the values the drawing does not hold), others are new rows of
        /// the certificate's board and circuit types.
        /// </summary>
        public static List<GarroraListRow> ToRows(Project project, Certificate cert, List<GarroraListRow> existing)
        {
            List<GarroraListRow> result = new List<GarroraListRow>();
            List<DistributionBoard> boards = new List<DistributionBoard>();
            // Supply-tree boards come first, parents before children, then the unsupplied ones.
            project.Model.GetItemsOfType(ref boards);
            boards.AddRange(project.BoardPurgatory);

            // All missing board IDs are filled before any row is written, so every FedFromDBID
            // below refers to a final ID. GetNextBoardID rescans each time, so boards with IDs 1,
            // 0, 0 end up as 1, 2, 3.
            foreach (DistributionBoard board in boards)
            {
                if (board.ID == 0)
                {
                    board.ID = project.GetNextBoardID();
                }
            }

            foreach (DistributionBoard board in boards)
            {
                // Matching is by ID only. Existing rows with no matching board are left out of the
                // result, and matched rows are changed in place.
                GarroraListRow row = existing?.Find(o => ToInt(o.GetPropertyValue("ID")) == board.ID)
                    ?? NewRow(cert, "DistributionBoard", "ID", "Designation", "Location", "SupplyToDB", "NoOfPhases", "Rating", "NominalVoltage", "FedFromDBID", "FedFromCDID", CIRCUITS_PROPERTY);
                Set(row, "ID", board.ID);
                Set(row, "Designation", board.Designation ?? "");
                Set(row, "Location", board.Location ?? "");
                Set(row, "SupplyToDB", board.FedFrom ?? "");
                Set(row, "NoOfPhases", board.NoOfPhases ?? "");
                Set(row, "Rating", board.Rating ?? "");
                Set(row, "NominalVoltage", board.NominalVoltage ?? "");

                BaseNode feed = board.Parent;
                // Fuses between a board and its feeding circuit are skipped to reach the circuit.
                while (feed is Fuse)
                {
                    feed = feed.Parent;
                }
                Circuit feedCircuit = feed as Circuit;
                DistributionBoard feedBoard = feedCircuit?.Parent as DistributionBoard;
                // A board hung directly from a supply, or from nothing, gets 0 for both links.
                Set(row, "FedFromDBID", feedBoard?.ID ?? 0);
                Set(row, "FedFromCDID", feedCircuit?.ID ?? 0);

                List<GarroraListRow> oldCircuits = row.GetPropertyValue(CIRCUITS_PROPERTY) as List<GarroraListRow>;
                List<GarroraListRow> circuits = new List<GarroraListRow>();
                // Starts after the highest ID among all children, non-circuits included, so new
                // circuit IDs cannot clash: children with IDs 3, 0 and 5 give the zero one ID 6.
                int nextID = 1;
                foreach (BaseNode node in board.Children)
                {
                    nextID = Math.Max(nextID, node.ID + 1);
                }
                int index = 0;
                foreach (BaseNode node in board.Children)
                {
                    Circuit c = node as Circuit;
                    if (c == null)
                    {
                        continue;
                    }
                    if (c.ID == 0)
                    {
                        c.ID = nextID++;
                    }
                    // Circuit rows are looked up only in this board's old list, so circuit IDs
                    // need only be unique within a board.
                    GarroraListRow crow = oldCircuits?.Find(o => ToInt(o.GetPropertyValue("ID")) == c.ID)
                        ?? NewRow(cert, "CircuitDetails_Type", "ID", "CircuitNumber", "CircuitDesignation", "CircuitType", "TypeOfWiring", "Rating", "Group", "DisplayIndex");
                    Set(crow, "ID", c.ID);
                    Set(crow, "CircuitNumber", c.Number ?? "");
                    Set(crow, "CircuitDesignation", c.Description ?? "");
                    Set(crow, "CircuitType", c.CircuitType ?? "");
                    Set(crow, "TypeOfWiring", c.TypeOfWiring ?? "");
                    Set(crow, "Rating", c.RatedCurrent ?? "");
                    Set(crow, "Group", c.Group);
                    // Counts circuits only, in child order, starting from 0.
                    Set(crow, "DisplayIndex", index++);
                    circuits.Add(crow);
                }
                // Replaces the old list, so rows of circuits no longer on the board are dropped.
                Set(row, CIRCUITS_PROPERTY, circuits);
                result.Add(row);
            }
            return result;
        }
    }
}
