/*
 * Represents one page of the document tree, holding its dimensions, title, grouping and
 * auxiliary-page settings, and offers depth-first walks over its descendants. Two identifiers are
 * created lazily. PageGUID is serialized and is generated on first read when blank. The print-time
 * unique ID is kept out of XML and is generated per instance. Repeating-page state, the background
 * image and its offsets are runtime-only and are also skipped when serializing.
 */
using Garrora.Printing.Binding;
using Garrora.Printing.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Entities
{
    public class PageEntity : RootEntity
    {
        public string PageGUID
        {
            get
            {
                // A blank or whitespace ID is replaced on first read and then kept, so assigning
                // an empty string makes the next read produce a new GUID.
                if (string.IsNullOrWhiteSpace(_PageGUID))
                {
                    _PageGUID = Guid.NewGuid().ToString();
                }
                return _PageGUID;
            }
            set
            {
                _PageGUID = value;
            }
        }

        private string _PageGUID = string.Empty;

        [XmlIgnore]
        public string uniquePageIDSetWhilstPrinting
        {
            get
            {
                // There is no setter and the value isn't serialized, so each instance, including a
                // freshly loaded one, gets its own ID on first read.
                if (string.IsNullOrWhiteSpace(_UniquePageID))
                {
                    _UniquePageID = Guid.NewGuid().ToString();
                }
                return _UniquePageID;
            }
        }

        private string _UniquePageID = string.Empty;
        public float Height { get; set; }
        public float Width { get; set; }
        public string Title { get; set; }
        public ePageRequirmentType RequiredmentType { get; set; }

        public string PageGroup { get; set; } = string.Empty;

        public bool IsAux { get; set; }
        public eAuxPageOrdering AuxPageOrdering { get; set; } = eAuxPageOrdering.EndOfDocument;
        public string PageBindingProperty { get; set; }

        public enum eAuxPageOrdering
        {
            Immediate,
            EndOfDocument
        }

        public enum ePageRequirmentType
        {
            Required,
            Optional
        }

        [XmlIgnore]
        public TemplateListBinder RepeatingListBinder { get; set; }

        [XmlIgnore]
        public int RepeatingPageIndex { get; set; }

        [XmlIgnore]
        public bool IsRepeatingPage { get { return RepeatingListBinder != null; } }

        [XmlIgnore]
        public string BackgroundImage { get; set; }

        [XmlIgnore]
        public int BGImageOffsetX { get; set; }

        [XmlIgnore]
        public int BGImageOffsetY { get; set; }

        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(Title))
            {
                // The field is read directly here, so a page whose PageGUID was never read shows
                // empty brackets.
                return $"Page ({Title}) [{_PageGUID}]";
            }
            return "Page";
        }

        public void GetBindingValue(string propertyname)
        {
        }

        /// <summary>
        /// Adds entities in pre-order, starting with the page itself, to whatever the caller's list
        /// already holds; the list isn't cleared first.
        /// </summary>
        public void GetAllEnitites(ref List<Entity> entities)
        {
            GetAllEnitites(this, ref entities);
        }

        private void GetAllEnitites(Entity current, ref List<Entity> entities)
        {
            entities.Add(current);

            foreach (Entity e in current.Children)
            {
                GetAllEnitites(e, ref entities);
            }
        }

        public void GetAllofType<T>(ref List<T> entities) where T : Entity
        {
            this.GetAllofType<T>(this, ref entities);
        }

        private void GetAllofType<T>(Entity current, ref List<T> entities) where T : Entity
        {
            // Types must match exactly, so subclasses are skipped: asking for TextEntity leaves
            // out PageNumberEntity, and asking for ImageEntity leaves out SignatureEntity.
            if (current.GetType() == typeof(T))
            {
                entities.Add(current as T);
            }

            foreach (Entity e in current.Children)
            {
                GetAllofType<T>(e, ref entities);
            }
        }

        public List<Entity> IntersectingEntities(RectangleF area)
        {
            // The page itself is never tested; only its children and their descendants are.
            List<Entity> found = new List<Entity>();

            foreach (Entity c in Children)
            {
                IntersectTest(area, c, ref found);
            }

            return found;
        }

        private void IntersectTest(RectangleF area, Entity e, ref List<Entity> entities)
        {
            if (e.Intersection(area))
            {
                entities.Add(e);
            }

            // Children are searched even when their parent misses the area, so a hit deep in the
            // tree is found even under a parent that doesn't intersect.
            foreach (Entity c in e.Children)
            {
                IntersectTest(area, c, ref entities);
            }
        }
    }

}
