/*
 * Lays out distribution boards for a diagram and writes pixel X and Y values back onto the board
 * rows. It first sets each feeding circuit's DBSupplyID to the board it supplies, then builds
 * DistributionBoardClass models with one CircuitLinker per circuit and marks the linkers that feed
 * other boards. Boards are placed on a column/row grid by PositionBoard, starting from each root,
 * and root trees are stacked so they don't overlap. Row numbers are then converted to pixels by
 * adding up the tallest board in each earlier row, columns are 350 px apart, and orphaned boards
 * go in one row beneath everything else. The ID fields use sign to carry meaning: both fed-from
 * IDs below 0 mark a root, and both at or below 0 with no feeders mark an orphan.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.CertificateBuilder.Core.GarroraListRowFormatter
{
    public class GarroraListRowFormatter
    {
        /// <summary>
        /// distributionBoards is appended to, not cleared, so any boards already in it take part in
        /// the lookups and the layout.
        /// </summary>
        public static void FormatDistributionBoards(List<GarroraListRow> DbBoards, List<DistributionBoardClass> distributionBoards, Certificate cert = null)
        {
            // USED TO FORMAT DB DATA FOR DISPLAY
            foreach (GarroraListRow db in DbBoards)
            {
                if (cert != null)
                {
                    // The DistributionBoard type is looked up again for every row; without a
                    // certificate this step is skipped.
                    CertificateType dbCert = cert.Types.Find(delegate (CertificateType o) { return o.TypeName == "DistributionBoard"; });
                    if (dbCert != null) db.VerifyRowProperties(dbCert);
                }

                // Only runs when FedFromDBID holds a boxed int above 0. It finds that parent
                // board's row, then the circuit in its CircuitDetails whose ID equals FedFromCDID,
                // and sets that circuit's DBSupplyID to this board's ID.
                object dbObj = db.GetPropertyValue("FedFromDBID");
                if (dbObj is int)
                {
                    int fedFromDBID = (int)dbObj;
                    if (fedFromDBID > 0)
                    {
                        GarroraListRow MatchingDBClr = DbBoards.Find(delegate (GarroraListRow d)
                        {
                            return d.GetPropertyValue<int>("ID") == fedFromDBID;
                        });

                        if (MatchingDBClr != null)
                        {
                            List<GarroraListRow> garroraClr = MatchingDBClr.GetProperty("CircuitDetails").Value as List<GarroraListRow>;

                            if(garroraClr != null)
                            {
                                int dbFedFromCircuitID = db.GetPropertyValue<int>("FedFromCDID");
                                if (dbFedFromCircuitID > 0)
                                {
                                    GarroraListRow MatchingClr = garroraClr.Find(delegate (GarroraListRow r)
                                    {
                                        return r.GetPropertyValue<int>("ID") == dbFedFromCircuitID;
                                    });

                                    if (MatchingClr != null)
                                    {
                                        MatchingClr.SetPropertyValue("DBSupplyID", db.GetPropertyValue<int>("ID"), false);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // convert to temporary internal data structure
            foreach (GarroraListRow dbrow in DbBoards)
            {
                // Designation and Location must have non-null values, since ToString is called on
                // them directly.
                DistributionBoardClass dbc = new DistributionBoardClass()
                {
                    ID = dbrow.GetPropertyValue<int>("ID"),
                    Designation = dbrow.GetPropertyValue("Designation").ToString(),
                    Location = dbrow.GetPropertyValue("Location").ToString(),
                    FedFromBoardID = dbrow.GetPropertyValue<int>("FedFromDBID"),
                    FedFromCircuitID = dbrow.GetPropertyValue<int>("FedFromCDID")
                };

                // CircuitDetails must hold a List<GarroraListRow>; any other value becomes null
                // here and the foreach below throws.
                List<GarroraListRow> circuits = dbrow.GetPropertyValue("CircuitDetails") as List<GarroraListRow>;

                foreach (GarroraListRow circuit in circuits)
                {
                    // Each linker starts as a non-feeder pointing at its own board; the pass below
                    // marks feeders and repoints them at the boards they supply.
                    CircuitLinker cl = new CircuitLinker()
                    {
                        CircuitID = circuit.GetPropertyValue<int>("ID"),
                        DBBOardID = dbc.ID,
                        IsFeeder = false,
                        DisplayIndex = circuit.GetPropertyValue<int>("DisplayIndex"),
                    };

                    dbc.CLinkers.Add(cl);
                }
                dbc.CircuitCount = circuits.Count;

                distributionBoards.Add(dbc);
            }

            // Sort our linkdata
            foreach (DistributionBoardClass board in distributionBoards)
            {
                // For example, if board 5 is fed from board 2's circuit 13, board 2's linker with
                // CircuitID 13 gets IsFeeder true and DBBOardID 5. A circuit ID of 0 or below
                // skips the board.
                DistributionBoardClass linkedBoard = distributionBoards.Find(delegate (DistributionBoardClass d)
                {
                    return d.ID == board.FedFromBoardID;
                });

                if (linkedBoard != null && board.FedFromCircuitID > 0)
                {
                    CircuitLinker clink = linkedBoard.CLinkers.Find(delegate (CircuitLinker c)
                    {
                        return c.CircuitID == board.FedFromCircuitID;
                    });

                    if (clink != null)
                    {
                        clink.IsFeeder = true;
                        clink.DBBOardID = board.ID;
                    }
                }
            }

            // Create the linked lists

            // We need to create a list for each parent branch that contains the boards to be displayed on that level.
            // some boards will be on shared layers
            // We'll iterate this list of our response rows to the new structure

            List<DistributionBoardPaths> LevelStructure = new List<DistributionBoardPaths>();
            // Only boards with both fed-from IDs below 0 are roots. Boards with zeros are not
            // roots, and they count as orphans unless they feed something.
            List<DistributionBoardClass> rootBoards = distributionBoards.FindAll(delegate (DistributionBoardClass o) { return o.IsRootBoard; });

            foreach (DistributionBoardClass dbBoard in rootBoards)
            {
                DistributionBoardPaths dbPaths = new DistributionBoardPaths()
                {
                    RootBoard = dbBoard
                };

                List<DistributionBoardClass> thisPathBoards = new List<DistributionBoardClass>();
                // Collects every non-root board reachable through feeder linkers, each once.
                GatherDownstreamBoards(distributionBoards, dbBoard.ID, ref thisPathBoards);
                dbPaths.LinkeDoards.AddRange(thisPathBoards);
                LevelStructure.Add(dbPaths);
            }

            // Calc the X and Y Data

            int initialX = 0;
            int initialY = 0;

            foreach (DistributionBoardPaths dbPaths in LevelStructure)
            {
                // Every root starts at column 0, row 0; the offset loop below spreads the root
                // trees apart vertically. The returned last row is not used.
                PositionBoard(initialX, initialY, dbPaths.RootBoard, distributionBoards);
            }

            // offset subsequent Y-Data for leading boards
            int YOffsetValue = 0;
            foreach (DistributionBoardPaths dpath in LevelStructure)
            {
                // Shifts the root and its downstream boards, then moves the next tree below this
                // one. For example, a tree whose boards reach row 2 pushes the next tree down by
                // 3. GetMaxY ignores the root, so a root with no downstream boards adds 1.
                dpath.offsetY(YOffsetValue);

                YOffsetValue = YOffsetValue + (dpath.GetMaxY() + 1);
            }

            // Calculate the Y positions for linked boards

            List<DistributionBoardClass> RootBoards = distributionBoards.FindAll((delegate (DistributionBoardClass o) { return o.IsOrphaned == false; }));

            foreach (DistributionBoardClass dbboard in RootBoards)
            {
                // calculate offset

                int currentRowHeight = 0;

                // Here "RootBoards" means every non-orphaned board, fed boards included. The pixel
                // Y is the sum of the tallest board in each earlier row: if row 0's tallest board
                // has 4 circuits (140 px) and row 1's has 2 (90 px), a board in row 2 gets Y =
                // 230.
                currentRowHeight = GetMaxRowHeight(dbboard.Y, RootBoards);

                GarroraListRow dbRow = DbBoards.Find(delegate (GarroraListRow d)
                {
                    return d.GetPropertyValue<int>("ID") == dbboard.ID;
                });

                if (dbRow != null)
                {
                    // Grid columns are 350 px wide, so column 2 lands at X = 700.
                    dbRow.SetPropertyValue("X", dbboard.X * 350, false);
                    dbRow.SetPropertyValue("Y", currentRowHeight, false);
                }
            }

            int orphanX = 0;

            int lastY = 0;

            if (LevelStructure.Count > 0 && RootBoards.Count > 0)
            {
                // The orphan row sits below the lowest row used by any root tree. When there are
                // no roots or no non-orphaned boards, lastY stays 0 and orphans are drawn at the
                // top.
                lastY = GetMaxRowHeight(LevelStructure.Max(b => b.GetMaxY()) + 1, RootBoards);
            }

            // A root that feeds nothing is also orphaned, so this pass overwrites the X and Y
            // given to it above.
            List<DistributionBoardClass> orphanBoards = distributionBoards.FindAll(delegate (DistributionBoardClass b) { return b.IsOrphaned == true; });

            foreach (DistributionBoardClass orphanedBoard in orphanBoards)
            {
                GarroraListRow dbRow = DbBoards.Find(delegate (GarroraListRow d)
                {
                    return d.GetPropertyValue<int>("ID") == orphanedBoard.ID;
                });

                if (dbRow != null)
                {
                    // Orphans are laid left to right in list order at 0, 350, 700 and so on.
                    dbRow.SetPropertyValue("X", orphanX * 350, false);
                    dbRow.SetPropertyValue("Y", lastY, false);
                }
                orphanX++;
            }
        }

        /// <summary>
        /// Adds up, for each row index from 0 to Y - 1, the height of the tallest board in that
        /// row; rows with no boards add nothing, and a Y of 0 or less gives 0.
        /// </summary>
        private static int GetMaxRowHeight(int Y, List<DistributionBoardClass> dbBoards)
        {
            int height = 0;

            List<DistributionBoardClass> boardsInScope = dbBoards.FindAll((delegate (DistributionBoardClass o) { return o.Y < Y; }));

            for (int q = 0; q < Y; q++)
            {
                List<DistributionBoardClass> boardsAtRow = boardsInScope.FindAll((delegate (DistributionBoardClass o) { return o.Y == q; }));

                if (boardsAtRow.Count > 0)
                {
                    int rowHeight = boardsAtRow.Max(o => o.Height);
                    height += rowHeight;
                }
            }

            return height;
        }

        /// <summary>
        /// Depth first: the first feeder child moves one column right on the parent's row, and
        /// later feeders stack below it in the same column. A cycle of feeders would recurse
        /// without end. Returns the last row taken by the board and the feeders below it, so the
        /// next feeder stacks below all of them.
        /// </summary>
        public static int PositionBoard(int x, int y, DistributionBoardClass dbBoard, List<DistributionBoardClass> allBoards)
        {
            // set initial
            dbBoard.X = x;
            // X and Y are grid column and row indexes; FormatDistributionBoards turns them into
            // pixels later.
            dbBoard.Y = y;

            // iterate through connected circuits
            int cIndex = 0;
            int maxY = y;
            foreach (CircuitLinker linker in dbBoard.CLinkers)
            {
                if (linker.IsFeeder)
                {
                    // go find the feeder board
                    DistributionBoardClass feederBoard = allBoards.Find(delegate (DistributionBoardClass b)
                    {
                        // The fed board is matched by circuit ID alone, so circuit IDs are
                        // expected to be unique across all boards. If no board matches, the
                        // recursive call receives null and throws on its first assignment.
                        return b.FedFromCircuitID == linker.CircuitID;
                    });

                    int ParentOffset = 0;
                    if (dbBoard != null) ParentOffset = dbBoard.Y;

                    // For example, a parent at (0, 0) with two leaf feeders places the first at
                    // (1, 0) and the second at (1, 1). x is only advanced on the first feeder, so
                    // later feeders stay in that column.
                    y = (cIndex > 0 ? maxY + 1 : ParentOffset);
                    x = (cIndex > 0 ? x : x + 1);

                    // maxY includes the deepest row used inside each feeder's own subtree.
                    maxY = Math.Max(maxY, PositionBoard(x, y, feederBoard, allBoards));

                    cIndex++;
                }
            }
            return maxY;
        }

        public static void GatherDownstreamBoards(List<DistributionBoardClass> dbBoards, int currentBoardID, ref List<DistributionBoardClass> foundBoards)
        {
            // Find the next board
            DistributionBoardClass current = dbBoards.Find(delegate (DistributionBoardClass o) {return o.ID == currentBoardID; });
            // The starting root is never added, only the boards downstream of it. The duplicate
            // check keeps a board reached through two feeders from being listed twice.
            if (current != null)
            {
                // add if not root
                if (!current.IsRootBoard)
                {
                    // (but add only if not already there!)
                    if(foundBoards.Find(delegate (DistributionBoardClass o) { return o.ID == current.ID; }) == null)
                        foundBoards.Add(current);
                }

                foreach (CircuitLinker link in current.CLinkers)
                {
                    // If we're found a feeder within one of its fed circuits....
                    if (link.IsFeeder)
                    {
                        // DBBOardID points at the fed board only after the feeder-marking pass in
                        // FormatDistributionBoards, so this must run after that pass.
                        GatherDownstreamBoards(dbBoards, link.DBBOardID, ref foundBoards);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One root board and the boards downstream of it, so the whole tree can be shifted down as a
    /// unit.
    /// </summary>
    public class DistributionBoardPaths
    {
        public DistributionBoardClass RootBoard { get; set; }
        /// <summary>
        /// Looks only at the linked boards, not the root, and starts from 0, so negative rows are
        /// never returned.
        /// </summary>
        public int GetMaxY()
        {
            int maxY = 0;

            foreach (DistributionBoardClass b in LinkeDoards)
            {
                if (b.Y > maxY)
                    maxY = b.Y;
            }

            return maxY;
        }

        public void offsetY(int offset)
        {
            // bump the root:
            RootBoard.Y = RootBoard.Y + offset;

            // iterate the links and bump Y
            foreach (DistributionBoardClass l in LinkeDoards)
            {
                l.Y = l.Y + offset;
            }
        }
        public List<DistributionBoardClass> LinkeDoards { get; set; } = new List<DistributionBoardClass>();
    }

    public class DistributionBoardClass
    {
        public int ID { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public string Designation { get; set; }
        public string Location { get; set; }

        public int CircuitCount { get; set; }

        /// <summary>
        /// True when the board has no parent (both fed-from IDs at or below 0) and feeds no other
        /// board.
        /// </summary>
        public bool IsOrphaned
        {
            get
            {
                if (this.FedFromBoardID <= 0 && this.FedFromCircuitID <= 0)
                {
                    List<CircuitLinker> feeders = CLinkers.FindAll(delegate (CircuitLinker c)
                    {
                        return c.IsFeeder == true;
                    });

                    return feeders.Count == 0;
                }

                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Pixel height: 25 per circuit plus 40, so 3 circuits give 115.
        /// </summary>
        public int Height
        {
            get
            {
                return (CircuitCount * 25) + 40;
            }
        }

        /// <summary>
        /// Strictly below 0: a board with fed-from IDs of 0 is not a root.
        /// </summary>
        public bool IsRootBoard
        {
            get
            {
                return (this.FedFromBoardID < 0 && this.FedFromCircuitID < 0);
            }
        }

        public DistributionBoardClass linkedBoard { get; set; }
        public int FedFromBoardID { get; set; }
        public int FedFromCircuitID { get; set; }

        /// <summary>
        /// One linker per circuit, in CircuitDetails order.
        /// </summary>
        public List<CircuitLinker> CLinkers = new List<CircuitLinker>();
    }
    public class CircuitLinker
    {
        public bool IsFeeder { get; set; }
        public int DisplayIndex { get; set; }
        /// <summary>
        /// Holds the owning board's ID until the circuit is marked as a feeder, then the ID of the
        /// board it supplies.
        /// </summary>
        public int DBBOardID { get; set; }
        public int CircuitID { get; set; }

        public override string ToString()
        {
            return String.Format($"{this.DisplayIndex}, {this.IsFeeder}, {this.DBBOardID}, {this.CircuitID}");
        }
    }
}
