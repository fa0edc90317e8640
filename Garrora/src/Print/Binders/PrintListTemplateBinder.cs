/*
 * Binds a print template list to an in-memory IList, with each element as one row whose properties
 * are read by name through PrintDataBinder.
 */
using System.Collections;
using Garrora.Data;
using Garrora.Printing.Binding;
using Garrora.Printing.Renderers;
using System;
using Garrora.Printing.Shared.Entities;
using Garrora.Printing.Core;
using System.Collections.Generic;
using System.Linq;
using Garrora.Printing.Shared;

namespace Garrora.Print.Binders
{
	public class PrintListTemplateBinder : TemplateListBinder
	{

        [RefCopy] private IList Row { get; set; }

        public PrintListTemplateBinder() : base(null, 0)
        {
        }

        public PrintListTemplateBinder(IList bindingObject) : base(bindingObject, bindingObject == null ? 0 : bindingObject.Count)
		{
			Row = bindingObject;
		}

		
        public override object GetObject(int index)
        {
	        // Out-of-range indexes yield null instead of throwing.
	        if (index >= 0 && index < Row.Count)
	        {
		        return Row[index];
	        }
	        return null;
        }

        public override object GetValue(string propertyname, int index, Printing.Shared.Entity currentEntity = null)
		{
			if (index >= 0 && index < Row.Count)
			{
                var o = Row[index];
				// A null element yields null for every property.
				if (o != null)
                {                   
                    return PrintDataBinder.GetPropertyValue(propertyname, o);
                }
			}
			return null;
		}


		public override bool IncludeRow(int rowIndex, string propertyName, string objectValue)
		{
			// automatically include all rows if there is no limit defined
			if (string.IsNullOrWhiteSpace(propertyName))
				return true;
			// The row is kept when the value's string form equals objectValue exactly and
			// case-sensitively; a null value excludes it.
			var v = GetValue(propertyName, rowIndex);
			return v != null && v.ToString() == objectValue;
		}


		public override void UpdateBindingObject(IEnumerable binderObject, int TotalRows)
        {
          
        }

    }
}
