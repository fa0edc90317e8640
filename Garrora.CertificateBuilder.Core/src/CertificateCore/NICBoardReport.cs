namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// PropertyMapReport for the distribution board report that comes with EICR reports
    /// </summary>
    public class NICBoardReport : PropertyMapReport<ReportOutput<BoardReport>>
    {
        // Comes from Template: EICRBase -> DistributionBoards ListType
        private const string BOARD_PROPERTY_NAME = "DisributionBoard";

        // Comes from Template: EICRBase -> DistributionBoards ListType
        private const string BOARD_LIST_PROPERTY_NAME = "DistributionBoards";

        // Comes From Template: DistributionBoard -> CircuitDetails ListType
        private const string CIRCUIT_DETAILS_PROPERTY_NAME = "CircuitDetails";

        /// <summary>
        /// A holder for the actual generated report categories
        /// </summary>
        private ReportOutput<BoardReport> Report
        {
            get;set;
        }

        /// <summary>
        /// Returns the final generated report
        /// </summary>
        /// <returns></returns>
        public override ReportOutput<BoardReport> GetReport()
        {
            return Report;
        }

        /// <summary>
        /// Initiates a Report for Distribution Board Circuit Details
        /// </summary>
        /// <param name="rootProperty"></param>
        public NICBoardReport(GarroraProperty rootProperty) : base(rootProperty)
        {
            Report = new ReportOutput<BoardReport>()
            {
                ReportTitle = "Distribution Board Summary"
            };
        }

        /// <summary>
        /// Generates a Report of Distribution Board Metrics
        /// </summary>
        public override void Process()
        {
            if (root == null)
            {
                return;
            }

            var boards = FindBoards(root);

            if (boards != null)
            {
                Report.TotalBoards = boards.Count;
                foreach (var board in boards)
                {
                    var circuits = board.GetProperty(CIRCUIT_DETAILS_PROPERTY_NAME);

                    BoardReport report = new BoardReport(board.Display);

                    if (circuits != null)
                    {
                        var rows = circuits.Value as List<GarroraListRow>;
                        if (rows != null)
                        {
                            report.BoardWays = rows.Count;
                            // A circuit counts as spare when its CircuitType is "S", e.g. 12 rows
                            // with 3 marked "S" gives 12 ways and 3 spare.
                            report.BoardWaysSpare = rows.FindAll(o => o.GetPropertyValue("CircuitType")?.ToString() == "S").Count;

                            int ThreePhase = 0;
                            int SinglePhase = 0;

                            // Segregate circuits into columns
                            var getGroups = rows.GroupBy(o => o.GetProperty("Group").Value).ToList();
                            foreach (var group in getGroups)
                            {
                                // Circuits sharing a Group value count as one three-phase way only
                                // when exactly three rows share it; any other group size counts as
                                // one single-phase way. For example groups of 3, 1 and 2 give one
                                // three-phase and two single-phase.
                                if (group.Count() == 3)
                                {
                                    ThreePhase += 1;
                                }
                                else
                                {
                                    SinglePhase += 1;
                                }
                            }

                            report.ThreePhase = ThreePhase;
                            report.SinglePhase = SinglePhase;
                        }
                    }

                    Report.ReportItems.Add(report);
                }
            }
        }

        /// <summary>
        /// Traverse the Map to locate the distribtion boards collection
        /// 
        /// DistributionBoards -> DisributionBoards -> CircuitDetails
        /// </summary>
        /// <param name="current"></param>
        /// <returns></returns>
        private List<GarroraListRow> FindBoards(GarroraProperty current)
        {
            if (current != null)
            {
                var rows = current.Value as List<GarroraListRow>;
                if (rows != null)
                {
                    if (current.PropertyName == BOARD_LIST_PROPERTY_NAME)
                    {
                        return rows;

                    }
                    else
                    {
                        // Every property of every row is followed until the board list is found;
                        // if it is nowhere the search returns null.
                        foreach (var row in rows)
                        {
                            foreach (var prop in row.RowProperties)
                            {
                                var found = FindBoards(prop);
                                if (found != null)
                                {
                                    return found;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }
    }
}
