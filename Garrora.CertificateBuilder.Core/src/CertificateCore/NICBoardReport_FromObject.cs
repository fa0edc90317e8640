/*
 * Builds a distribution board summary from a board designer project model. Process gathers each
 * DistributionBoard in the model and adds one BoardReport per board, with its circuit count, spare
 * count and phase ways. GetReport returns the same report object, which holds only its title until
 * Process runs; a second Process call appends every board again.
 */
using ElectricalDesigner.Core;
using ElectricalDesigner.Core.Project;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    /// <summary>
    /// The distribution board summary of NICBoardReport, taken from a board designer drawing
    /// instead of a property map.
    /// </summary>
    public class NICBoardReport_FromObject
    {
        private readonly ProjectModel model;
        private ReportOutput<BoardReport> Report { get; set; }

        public NICBoardReport_FromObject(ProjectModel model)
        {
            this.model = model;
            Report = new ReportOutput<BoardReport>()
            {
                ReportTitle = "Distribution Board Summary"
            };
        }

        public ReportOutput<BoardReport> GetReport()
        {
            return Report;
        }

        public void Process()
        {
            List<DistributionBoard> boards = new List<DistributionBoard>();
            // With a null model the list stays empty, so TotalBoards is 0 and no items are added.
            model?.GetItemsOfType(ref boards);
            Report.TotalBoards = boards.Count;
            foreach (var board in boards)
            {
                // Only direct Circuit children count; BoardWays includes spares.
                List<Circuit> circuits = board.Children.OfType<Circuit>().ToList();
                BoardReport report = new BoardReport(board.Designation)
                {
                    BoardID = board.ID,
                    BoardWays = circuits.Count,
                    BoardWaysSpare = circuits.Count(o => o.CircuitType == "S")
                };
                // As in NICBoardReport: a group of exactly three circuits is one three-phase way.
                foreach (var group in circuits.GroupBy(o => o.Group))
                {
                    if (group.Count() == 3)
                    {
                        report.ThreePhase += 1;
                    }
                    else
                    {
                        // Any other group size, e.g. two or four circuits, counts as a single
                        // single-phase way.
                        report.SinglePhase += 1;
                    }
                }
                Report.ReportItems.Add(report);
            }
        }
    }
}
