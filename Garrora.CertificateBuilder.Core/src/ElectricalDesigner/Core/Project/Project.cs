using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace ElectricalDesigner.Core.Project
{
    /// <summary>
    /// A board designer project: its title, drawing and the boards not yet supplied. Kept as XML
    /// (Save/Load, also the library form) or as JSON in a .edpj file (SaveJson/LoadJson).
    /// </summary>
    public class Project
    {
        public const string FileFilter = "Electrical Designer Project (*.edpj)|*.edpj|Electrical Designer Project XML (*.edp)|*.edp";

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented
        };

        private int _savedChangeCount = -1;

        public string Title { get; set; }

        public ProjectModel Model { get; set; } = new ProjectModel();

        /// <summary>
        /// Boards that belong to the project but are supplied by nothing yet.
        /// </summary>
        public List<DistributionBoard> BoardPurgatory { get; set; } = new List<DistributionBoard>();

        /// <summary>
        /// Written by the canvas layout: the non-circuit nodes placed at each column.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public Dictionary<int, List<BaseNode>> ProcessedBoardsAtLevel { get; } = new Dictionary<int, List<BaseNode>>();

        /// <summary>
        /// True until the project is saved or loaded, and again after any change to its nodes.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public bool IsDirty
        {
            get { return _savedChangeCount != BaseNode.ChangeCount; }
        }

        private void MarkSaved()
        {
            _savedChangeCount = BaseNode.ChangeCount;
        }

        public int GetNextBoardID()
        {
            int max = 0;
            List<DistributionBoard> boards = new List<DistributionBoard>();
            Model.GetItemsOfType(ref boards);
            boards.AddRange(BoardPurgatory);
            foreach (var b in boards)
            {
                max = Math.Max(max, b.ID);
            }
            return max + 1;
        }

        /// <summary>
        /// A supplied board is taken out of its system into BoardPurgatory; an unsupplied one is
        /// removed from the project.
        /// </summary>
        public void RemoveBoard(DistributionBoard board)
        {
            if (BoardPurgatory.Remove(board))
            {
                BaseNode.ChangeCount++;
                return;
            }
            board.Parent?.RemoveChild(board);
            BoardPurgatory.Add(board);
        }

        /// <summary>
        /// Removes a main supply; the boards it fed wait unsupplied in BoardPurgatory.
        /// </summary>
        public void RemoveSupply(MainSupply supply)
        {
            Model.ProjectSupplies.Remove(supply);
            foreach (var child in new List<BaseNode>(supply.Children))
            {
                BaseNode node = child;
                while (node is Fuse && node.Children.Count > 0)
                {
                    node = node.Children[0];
                }
                DistributionBoard board = node as DistributionBoard;
                if (board != null)
                {
                    board.Parent?.RemoveChild(board);
                    BoardPurgatory.Add(board);
                }
            }
            BaseNode.ChangeCount++;
        }

        private void ForAllNodes(Action<BaseNode> action)
        {
            foreach (var supply in Model.ProjectSupplies)
            {
                supply.Traverse(action);
            }
            foreach (var board in BoardPurgatory)
            {
                board.Traverse(action);
            }
        }

        public void DeSelectAll()
        {
            ForAllNodes(n => n.Selected = false);
        }

        /// <summary>
        /// Selects every node whose text holds the given text, in any letter case.
        /// </summary>
        public void Find(string text)
        {
            ForAllNodes(n =>
            {
                if (n.DisplayText != null && n.DisplayText.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    n.Selected = true;
                }
            });
        }

        private void AfterLoad()
        {
            Model.RestoreLinks();
            foreach (var board in BoardPurgatory)
            {
                board.RestoreParents();
            }
            // A project just read from a file or library item holds what was saved.
            MarkSaved();
        }

        #region XML
        public byte[] Save()
        {
            XmlSerializer ser = new XmlSerializer(typeof(Project));
            using (MemoryStream ms = new MemoryStream())
            {
                ser.Serialize(ms, this);
                MarkSaved();
                return ms.ToArray();
            }
        }

        public void Save(string filename)
        {
            File.WriteAllBytes(filename, Save());
        }

        public static Project Load(byte[] data)
        {
            XmlSerializer ser = new XmlSerializer(typeof(Project));
            using (MemoryStream ms = new MemoryStream(data))
            {
                Project p = (Project)ser.Deserialize(ms);
                p.AfterLoad();
                return p;
            }
        }

        public static Project Load(string filename)
        {
            return Load(File.ReadAllBytes(filename));
        }
        #endregion

        #region JSON
        public void SaveJson(string filename)
        {
            File.WriteAllText(filename, JsonConvert.SerializeObject(this, JsonSettings), Encoding.UTF8);
            MarkSaved();
        }

        public static Project LoadJson(string filename)
        {
            Project p = JsonConvert.DeserializeObject<Project>(File.ReadAllText(filename), JsonSettings);
            p.AfterLoad();
            return p;
        }
        #endregion

        #region Certificate map
        /// <summary>
        /// The project's boards as "DistributionBoards" rows of a certificate made from
        /// certificate (its board and circuit types give new rows their properties); rows of
        /// existingRows with the same board ID are updated in place.
        /// </summary>
        public List<GarroraListRow> SaveToMap(Certificate certificate, List<GarroraListRow> existingRows)
        {
            List<GarroraListRow> rows = MapConverter.ToRows(this, certificate, existingRows);
            MarkSaved();
            return rows;
        }

        /// <summary>
        /// A property map holding the project's boards under the given property name.
        /// </summary>
        public PropertyMap Convert(string propertyName)
        {
            PropertyMap map = new PropertyMap();
            map.PropertiesValues.Add(new GarroraProperty(propertyName, MapConverter.ToRows(this, null, null)));
            return map;
        }
        #endregion
    }
}
