using Garrora.Printing.Core;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Printing.Binding
{
    /// <summary>
    /// Supplies the values of a document's tags from one bound object.
    /// </summary>
    public abstract class TemplateBinder
    {
        [RefCopy]
        public object BindingObject { get; set; }

        protected TemplateBinder(object bindingObject)
        {
            BindingObject = bindingObject;
        }

        /// <summary>
        /// The value at a dotted property path of the bound object; null when the path does not
        /// resolve.
        /// </summary>
        public virtual object GetValue(string propertyname)
        {
            return PrintEngine.GetPropertyValue(BindingObject, propertyname);
        }
    }

    /// <summary>
    /// The data binders of a print package.
    /// </summary>
    public class TemplateBinderList : List<TemplateBinder>
    {
        public List<T> GetBinders<T>() where T : TemplateBinder
        {
            return this.OfType<T>().ToList();
        }
    }

    /// <summary>
    /// Supplies the rows of a table, a flow container or a repeating page. StartIndex and
    /// DrawnRows keep the place of a table that continues over pages.
    /// </summary>
    public abstract class TemplateListBinder
    {
        [RefCopy]
        public IEnumerable BindingObject { get; set; }
        public int TotalRows { get; set; }
        public int StartIndex { get; set; }
        public int DrawnRows { get; set; }

        /// <summary>
        /// The list property (table PropertyName or page binding property) this binder serves.
        /// </summary>
        public string ListName { get; set; }

        /// <summary>
        /// Set once a repeating page has taken this binder.
        /// </summary>
        public bool Assigned { get; set; }

        /// <summary>
        /// One binder per item, for the page copies a repeating page makes.
        /// </summary>
        public List<TemplateListBinder> ChildBinders { get; set; } = new List<TemplateListBinder>();

        private int NextChild;

        protected TemplateListBinder(IEnumerable bindingObject, int TotalRows)
        {
            BindingObject = bindingObject;
            this.TotalRows = TotalRows;
        }

        /// <summary>
        /// The child binders in turn, one for each page copy; null when they are used up.
        /// </summary>
        public virtual TemplateListBinder GetChild()
        {
            if (NextChild < ChildBinders.Count)
                return ChildBinders[NextChild++];
            return null;
        }

        public virtual object GetObject(int index)
        {
            if (BindingObject == null || index < 0)
                return null;
            return BindingObject.Cast<object>().Skip(index).FirstOrDefault();
        }

        public virtual object GetValue(string propertyname, int index, Entity currentEntity = null)
        {
            return PrintEngine.GetPropertyValue(GetObject(index), PrintEngine.GetProperty(propertyname));
        }

        public virtual bool IncludeRow(int rowIndex, string propertyName, string objectValue)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                return true;
            object v = GetValue(propertyName, rowIndex);
            return v != null && v.ToString() == objectValue;
        }

        public virtual void UpdateBindingObject(IEnumerable binderObject, int TotalRows)
        {
            BindingObject = binderObject;
            this.TotalRows = TotalRows;
        }

        /// <summary>
        /// Called before a row is drawn; a binder that loads rows lazily prepares here.
        /// </summary>
        public virtual void BeginRow(BaseRenderer.eRenderMode renderMode)
        {
        }

        /// <summary>
        /// Called after each row, drawn or filtered out; a binder releases per-row state here.
        /// </summary>
        public virtual void EndRow()
        {
        }
    }
}
