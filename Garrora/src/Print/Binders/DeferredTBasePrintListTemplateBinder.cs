/*
 * Binds a print template list to database records given only by ID, building each row's object on
 * demand by reflection and caching it for the duration of one row. GetValue reads properties
 * through PrintDataBinder, with special handling for document data held in cloud storage.
 * IncludeRow filters rows with a loose, case-insensitive comparison. EndRow clears the cache, so
 * it must run between rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Printing.Binding;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared.Entities;
using Garrora.Printing.Core;
using System.Threading.Tasks;
using System.Linq;
using Garrora.Printing.Shared;

namespace Garrora.Print.Binders
{
    public class DeferredTBasePrintListTemplateBinder : TemplateListBinder
    {
        [RefCopy] protected List<int> ObjectIDs { get; set; }
        protected Type ObjectType { get; set; }
        /// <summary>
        /// Not keyed by index: once set, GetObject returns this object for any valid index until
        /// EndRow resets it.
        /// </summary>
        protected object CachedRowObject = null;

        public DeferredTBasePrintListTemplateBinder() : base(null, 0)
        {
            
        }

        public DeferredTBasePrintListTemplateBinder(List<int> ObjectIDs, Type objType) : base(ObjectIDs, ObjectIDs == null ? 0 : ObjectIDs.Count)
		{
            ObjectType = objType;
            this.ObjectIDs = ObjectIDs;
        }

        public override void BeginRow(BaseRenderer.eRenderMode renderMode)
        {
            
            base.BeginRow(renderMode);
            
        }

        public override void EndRow()
        {
            CachedRowObject = null;
            base.EndRow();
        }

        public override object GetObject(int index)
        {
			if (index >= 0 && index < ObjectIDs.Count)
			{
                var id = ObjectIDs[index];

                if (CachedRowObject == null)
                {
                    var constructors = ObjectType.GetConstructors();

					// Records are constructed from (id, read options); TDocument takes an extra
					// false argument.
					if (ObjectType == typeof(TDocument))
						CachedRowObject = Activator.CreateInstance(ObjectType, id, TBase.eReadOptions.Any_USE_WITH_CARE, false);
					else
						CachedRowObject = Activator.CreateInstance(ObjectType, id, TBase.eReadOptions.Any_USE_WITH_CARE);
                }
				return CachedRowObject;
			}
			return null;
		}

		public override object GetValue(string propertyname, int index, Printing.Shared.Entity currentEntity = null)
		{
			if (index >= 0 && index < ObjectIDs.Count)
			{
                var o = GetObject(index);
				if (o != null)
				{
                    // For "Data" and "Data_Lazy" only TDocument rows produce a value; other row
                    // types fall through to null.
                    if (propertyname == "Data" || propertyname == "Data_Lazy")
					{
						var doc = o as TDocument;
						if (doc != null)
						{
							// Cloud-stored documents load their data cache on a separate task
							// while the caller blocks until it finishes, and the loaded cache is
							// returned as the value.
							if (doc.DocumentType == TDocument.eDocumentType.CloudStorage)
							{
                                var loadTask = new Task(() => doc.LoadCloudStorageDataCache().GetAwaiter().GetResult());
                                loadTask.Start();
                                loadTask.GetAwaiter().GetResult();
                                return doc.CloudStorageDataCache;
                            }
							else
							{
								var dataValue = PrintDataBinder.GetPropertyValue(propertyname, o);

						
								if (dataValue is byte[])
								{
                                    return (byte[])dataValue;
								}
								return dataValue;
							}
						}
					}
					else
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
			var v = GetValue(propertyName, rowIndex);

			// Double quotes become spaces and outer whitespace is trimmed before a
			// case-insensitive comparison, so a filter of Open wrapped in double quotes matches a
			// value of open.
			string toTestValue = objectValue.Replace("\"", " ").Trim();
			string currentObjectValue = v?.ToString();


			return v != null && currentObjectValue.ToLower() == toTestValue.ToLower();
		}


		public override void UpdateBindingObject(IEnumerable binderObject, int TotalRows)
        {
            
          
        }


        
    }

    
}
