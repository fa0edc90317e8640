using ElectricalDesigner.Controls;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace ElectricalDesigner.Core.Project
{
    /// <summary>
    /// The drawing of a project: its supply trees, free text notes and the zones derived from
    /// board locations.
    /// </summary>
    public class ProjectModel
    {
        public List<BaseNode> ProjectSupplies { get; set; } = new List<BaseNode>();
        public List<DrawingComment> Comments { get; set; } = new List<DrawingComment>();

        [XmlIgnore]
        [JsonIgnore]
        public List<Zone> Zones { get; set; } = new List<Zone>();

        /// <summary>
        /// Adds every node of type T in the supply trees to list, parents before children.
        /// </summary>
        public void GetItemsOfType<T>(ref List<T> list) where T : BaseNode
        {
            List<T> found = list;
            foreach (var supply in ProjectSupplies)
            {
                supply.Traverse(n =>
                {
                    if (n is T t)
                    {
                        found.Add(t);
                    }
                });
            }
        }

        public int BoardCount()
        {
            List<DistributionBoard> boards = new List<DistributionBoard>();
            GetItemsOfType(ref boards);
            return boards.Count;
        }

        /// <summary>
        /// The rectangle around every visible node (and, in the board drawing, every comment) in
        /// the given mode; empty when there is nothing.
        /// </summary>
        public RectangleF GetBounds(Canvas.eDisplayMode mode)
        {
            List<RectangleF> all = new List<RectangleF>();
            foreach (var supply in ProjectSupplies)
            {
                supply.Traverse(n =>
                {
                    if (n.Visible && !(mode == Canvas.eDisplayMode.Simplified && n is Circuit))
                    {
                        all.Add(n.GetExtents(mode));
                    }
                });
            }
            if (mode == Canvas.eDisplayMode.Simplified)
            {
                foreach (var cm in Comments)
                {
                    all.Add(cm.GetExtents(mode));
                }
            }
            if (all.Count == 0)
            {
                return RectangleF.Empty;
            }
            RectangleF bounds = all[0];
            foreach (var r in all)
            {
                bounds = RectangleF.Union(bounds, r);
            }
            return bounds;
        }

        /// <summary>
        /// Builds the drawing from the boards of a certificate: a board fed from a circuit of
        /// another board hangs under that circuit; of the boards fed from no board, the main one
        /// (chosen by chooseMainBoard when there are several) hangs under a new main supply and
        /// the rest wait unsupplied in the project's BoardPurgatory.
        /// </summary>
        public static ProjectModel LoadFromJson(JSystem system, Project project, Func<List<DistributionBoard>, DistributionBoard> chooseMainBoard)
        {
            ProjectModel model = new ProjectModel();
            List<DistributionBoard> boards = new List<DistributionBoard>();
            Dictionary<DistributionBoard, GarroraListRow> rows = new Dictionary<DistributionBoard, GarroraListRow>();

            foreach (GarroraListRow row in system.Boards)
            {
                DistributionBoard board = MapConverter.BoardFromRow(row);
                boards.Add(board);
                rows.Add(board, row);
            }

            List<DistributionBoard> roots = new List<DistributionBoard>();
            foreach (DistributionBoard board in boards)
            {
                int fedFromBoard = MapConverter.ToInt(rows[board].GetPropertyValue("FedFromDBID"));
                int fedFromCircuit = MapConverter.ToInt(rows[board].GetPropertyValue("FedFromCDID"));
                DistributionBoard parent = fedFromBoard > 0 ? boards.Find(o => o.ID == fedFromBoard && o != board) : null;
                BaseNode circuit = parent?.Children.Find(o => o.ID == fedFromCircuit);
                if (circuit != null)
                {
                    circuit.AddChild(board);
                }
                else
                {
                    roots.Add(board);
                }
            }

            if (roots.Count > 0)
            {
                DistributionBoard main = roots.Count == 1 ? roots[0] : chooseMainBoard?.Invoke(roots);
                if (main != null)
                {
                    MainSupply supply = new MainSupply();
                    supply.AddChild(main);
                    model.ProjectSupplies.Add(supply);
                    roots.Remove(main);
                }
                project.BoardPurgatory.AddRange(roots);
            }

            return model;
        }

        internal void RestoreLinks()
        {
            Dictionary<string, BaseNode> byId = new Dictionary<string, BaseNode>();
            foreach (var supply in ProjectSupplies)
            {
                supply.RestoreParents();
                supply.Traverse(n => byId[n.NodeID] = n);
            }
            foreach (var cm in Comments)
            {
                if (cm.AttachmentNodeID != null && byId.TryGetValue(cm.AttachmentNodeID, out BaseNode node))
                {
                    cm.AtttachmentNode = node;
                }
            }
        }
    }

    /// <summary>
    /// The distribution boards of a certificate, as read from its property map.
    /// </summary>
    public class JSystem
    {
        public const string BOARDS_PROPERTY = "DistributionBoards";

        public List<GarroraListRow> Boards { get; set; } = new List<GarroraListRow>();

        public void LoadFromMap(PropertyMap map)
        {
            Boards = map?.FindProperty(BOARDS_PROPERTY)?.getValue() as List<GarroraListRow> ?? new List<GarroraListRow>();
        }
    }
}
