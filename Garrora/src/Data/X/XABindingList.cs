using System;
using System.Collections.Generic;
using System.Collections;
using Garrora.Data.X.Amalgamation;
using System.ComponentModel;

namespace Garrora.Data.X
{
    /// <summary>
    /// Enhanced version of List<T>.
    /// Contains related child collections.
    /// </summary>
    public class XABindingList<T> : XBindingListBase, IBindingList, IList, ICollection, IEnumerable, IXCustomTotals
        where T : XABase, new()
    {

        private List<T> _list;
        private Dictionary<Type, IDictionary> _dictionary;
        /// <summary>
        /// The BusObject Type as key, list of properties that should be derived when the bindinglist is generated
        /// </summary>
        protected Dictionary<Type, List<string>> _requiredProperties;
        /// <summary>
        /// The BusObject Type as key, HashSet of same properties used in _requiredProperties
        /// It speeds up the searches in the collection. Use List for ordering in the construction of the queries, but HashSet for efficient lookup
        /// </summary>
        protected Dictionary<Type, HashSet<string>> _requiredPropertiesHashes;



        public override IList List
        {
            get { return _list; }
        }

        /// <summary>
        /// Initializes the XABindingList - i.e. loads the underlying collections of the Amalgamation class
        /// </summary>
        internal void Init(List<T> list, Dictionary<Type, IDictionary> dictionary, Dictionary<Type, List<string>> requiredProperties, List<string> fieldNames)
        {
            // All fields are set before the reset event below, so handlers that read Count, List
            // or FieldVisible see the new data.
            _dictionary = dictionary;
            _list = list;
            _requiredProperties = requiredProperties;
            // Builds a hash set per type from the ordered lists. The lists keep query order and
            // the sets give fast Contains lookups. Both must hold the same names.
            _requiredPropertiesHashes = new Dictionary<Type, HashSet<string>>();
            foreach (var requiredItem in _requiredProperties)
            {
                _requiredPropertiesHashes.Add(requiredItem.Key, new HashSet<string>(requiredItem.Value));
            }

            _FieldNames = fieldNames;
            // Field names are copied into a hash set, so a duplicate name in fieldNames appears
            // once here but stays twice in _FieldNames.
            _FieldNameHashes = new HashSet<string>(_FieldNames);

            // A Reset tells bound controls to rebind from scratch, since the entire content was
            // replaced.
            OnListChanged(resetEvent);
        }


        /// <summary>
        /// Required to stop massive memory leaks, where the referencial integrity is so strong, 
        /// that it did not release the Business Objects.
        /// </summary>
        protected override void DisposeGeneric()
        {
            // Clears the per-type lookups and disposes every item, so that references between
            // business objects no longer keep them alive.
            _dictionary.Clear();
            if (_list != null)
            {
                foreach (T item in _list)
                {
                    item.Dispose();
                }
            }
            _list.Clear();
        }


        protected override GarroraReportOptions GetPropertyReportOptionsAttrib(string propertyName)
        {
            return GetPropertyReportOptionsAttrib<T>(propertyName);
        }


        public string GetShardCustomTotalCellHint(string propertyName, XBase item, string displayFormat)

        {
            return GetShardCustomTotalCellHint<T>(propertyName, item, displayFormat);
            
        }


        public decimal GetCustomTotal(string propertyName, List<object> filteredObjects, string currentFilter)
        {
            return GetCustomTotal<T>(_list, propertyName, filteredObjects, currentFilter);
        }


        public bool FieldVisible(string FieldName)
        {
            // Returns false before Init has run, when no field names exist yet.
            return (_FieldNameHashes != null) && (_FieldNameHashes.Contains(FieldName));
        }

        /// <summary>
        /// The cache is valid only for the exact filter string last used for this property. Any
        /// other string, including a different empty or null filter, counts as a miss.
        /// </summary>
        public bool IsCustomTotalCached(string propertyName, string currentFilter)
        {
            bool toReturn = false;

            if (lastFilterIDListBasedCustomTotal.ContainsKey(propertyName))
            {
                toReturn = (lastFilterIDListBasedCustomTotal[propertyName] == currentFilter);
            }
            return toReturn;
        }

        /// <summary>
        /// Returns zero when nothing is cached for the property, so callers should check
        /// IsCustomTotalCached first to tell a real zero from a miss.
        /// </summary>
        public decimal GetCachedTotal(string propertyName)
        {
            decimal toReturn = default(decimal);

            if (lastTotalIDListBasedCustomTotal.ContainsKey(propertyName))
            {
                toReturn = lastTotalIDListBasedCustomTotal[propertyName];
            }
            return toReturn;
        }


        /// <summary>
        /// Merges another list into this one, one object type at a time. For a type already held
        /// here, only records whose key is new are added, so a record present in both lists keeps
        /// this list's copy. For a type not held here, the whole dictionary is taken over along
        /// with every item of that type.
        /// </summary>
        public void Join(XABindingList<T> bindingList)
        {
            foreach (var dictionaryitem in bindingList._dictionary)
            {
                if (_dictionary.ContainsKey(dictionaryitem.Key))
                {
                    // Collects the IDs of records this merge actually added, so that only their
                    // items are appended to _list and items for keys already present are not
                    // listed twice.
                    HashSet<int> idToUpdateList = new HashSet<int>();
                    foreach (DictionaryEntry dictionaryItemEntry in dictionaryitem.Value)
                    {
                        if (!_dictionary[dictionaryitem.Key].Contains(dictionaryItemEntry.Key))
                        {
                            _dictionary[dictionaryitem.Key].Add(dictionaryItemEntry.Key, dictionaryItemEntry.Value);
                            idToUpdateList.Add(((XBase)dictionaryItemEntry.Value).ID);
                        }
                    }
                    foreach (T item in bindingList.List)
                    {
                        // Items are matched on the exact runtime type of XObject, so an object of
                        // a derived type is not picked up under its base type's key.
                        if (item.XObject.GetType() == dictionaryitem.Key)
                        {
                            if (idToUpdateList.Contains(item.ID))
                            {
                                _list.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    _dictionary.Add(dictionaryitem.Key, dictionaryitem.Value);
                    foreach (T item in bindingList.List)
                    {
                        if (item.XObject.GetType() == dictionaryitem.Key)
                        {
                            _list.Add(item);
                        }
                    }
                }
            }
            Reindex();
            //some awkwardness because of covariance, interfaces do not know each-other
            _JoinMetaDict<string, List<string>>(bindingList._requiredProperties, _requiredProperties);
            _JoinMetaDict<string, HashSet<string>>(bindingList._requiredPropertiesHashes, _requiredPropertiesHashes);

            // _FieldNames and _FieldNameHashes are merged separately, because the list keeps
            // column order while the hash set serves FieldVisible lookups.
            foreach (var item in bindingList._FieldNames)
            {
                if (!_FieldNames.Contains(item))
                {
                    _FieldNames.Add(item);
                }
            }
            foreach (var item in bindingList._FieldNameHashes)
            {
                if (!_FieldNameHashes.Contains(item))
                {
                    _FieldNameHashes.Add(item);
                }
            }
        }


        /// <summary>
        /// Helper function to join the dictionaries involved in meta data gathering, like _requiredProperties and 
        /// _requiredPropertiesHashes
        /// </summary>
        /// <typeparam name="U">The type of the inner generic parameter of the component, i.e. string in 
        /// Dictionary<Type, List{string}></typeparam>
        /// <typeparam name="V">The type of the collection component, i.e. Dictionary<Type, List{string}> as List{string}</typeparam>
        /// <param name="sourcedictionary"></param>
        /// <param name="targetdictionary"></param>
        private void _JoinMetaDict<U, V>(Dictionary<Type, V> sourcedictionary, Dictionary<Type, V> targetdictionary) where V : ICollection<U>
        {
            // For a type in both dictionaries, missing entries are appended to the target's
            // existing collection. For a new type, the source's collection object itself is stored
            // under that key.
            foreach (var item in sourcedictionary)
            {
                if (targetdictionary.ContainsKey(item.Key))
                {
                    foreach (var subitem in item.Value)
                    {
                        if (!targetdictionary[item.Key].Contains(subitem))
                        {
                            targetdictionary[item.Key].Add(subitem);
                        }
                    }
                }
                else
                {
                    targetdictionary.Add(item.Key, item.Value);
                }
            }

        }


        /// <summary>
        /// Numbers items from 0 in their current _list order. ReloadObject relies on these numbers
        /// to address _list directly.
        /// </summary>
        private void Reindex()
        {
            int i = 0;
            foreach (T item in _list)
            {
                item.XObject.IndexInList = i;
                item.IndexInList = i++;
            }
        }

        /// <summary>
        /// Command to reload a single requested object from the database.
        /// Only use it for editing or other purpose where the querying, sorting, filtering is already over.
        /// </summary>
        /// <typeparam name="U">objecttype to reload, i.e. XJobBase or XCustomerBase</typeparam>
        /// <param name="objectID">the ID of the object to reload</param>
        public void ReloadObject<U>(int objectID) where U : XBase, new()
        {
            Type objecttype = typeof(U);
            //only reload if the binding list stores that object type
            //and required properties are defined for reloading
            if (_requiredProperties.ContainsKey(objecttype)
                && _dictionary.ContainsKey(objecttype))
            {
                //load the requested object from the database
                U loadedObject = new U().GetFromDB<U>(_requiredProperties[objecttype], new U().GetSearchIDFieldName, objectID);

                // An ID that is not already held is ignored, so reloading never adds a new row.
                if (_dictionary[objecttype].Contains(objectID))
                {
                    // Takes the position from the stored object's IndexInList rather than
                    // searching _list. This only works while IndexInList matches the object's real
                    // position, which Reindex assigns.
                    int indexInList = ((XBase)_dictionary[objecttype][objectID]).IndexInList;
                    //now put in the new object to correct place
                    T newItem = XAmalgamationItemBase.BuildItem<T, XAmalgamationItem<U>, U>(loadedObject);
                    //if the item is null, that means some of the filter based on the bindinglist was violated
                    //in this case we leave the bindinglist untouched.
                    if (newItem != null)
                    {
                        // The replacement inherits the old position so a later reload of the same
                        // ID finds it in the same slot.
                        newItem.IndexInList = indexInList;
                        _dictionary[objecttype][objectID] = loadedObject;
                        _list[indexInList] = newItem;

                        // ItemChanged with the single index lets bound grids refresh one row
                        // instead of the whole list.
                        OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, indexInList));
                    }
                }
            }
        }


        #region IList Members

        public T this[int index]
        {
            get
            {
                return _list[index];
            }
            set
            {
                _list[index] = value;
            }
        }

        public void Remove(T value)
        {
            _list.Remove(value);
        }
        //please avoid mixed useage of Remove(object) and Remove<T>() functions!!! UNTESTED

        public void Add(T value)
        {
            _list.Add(value);
        }


        #endregion

        /// <summary>
        /// Raises the <see cref="ListChanged"/> event.
        /// </summary>
        protected virtual void OnListChanged(ListChangedEventArgs ev)
        {
            // Raising the event does nothing when no handler is attached.
            if (onListChanged != null)
            {
                onListChanged(this, ev);
            }
        }

        #region IList Members

        /// <summary>
        /// Bound grids see the list as read-only. The Add and Remove methods for T still change
        /// _list but raise no change event.
        /// </summary>
        public bool IsReadOnly
        {
            get { return true; }
        }

        #endregion

        #region IBindingList Members

        bool IBindingList.AllowEdit
        {
            get { return false; }
        }

        bool IBindingList.AllowNew
        {
            get { return false; }
        }

        /// <summary>
        /// Removal is not advertised, like AllowEdit and AllowNew, since the object-typed Remove
        /// and RemoveAt throw.
        /// </summary>
        bool IBindingList.AllowRemove
        {
            get { return false; }
        }

        bool IBindingList.SupportsChangeNotification
        {
            get { return true; }
        }

        bool IBindingList.SupportsSearching
        {
            get { return false; }
        }

        bool IBindingList.SupportsSorting
        {
            get { return false; }
        }

        #endregion

        #region ICollection Members

        public override int Count
        {
            get
            {
                // Reports 0 before Init has assigned a list, so grids can query Count safely.
                if (_list != null)
                {
                    return _list.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public object SyncRoot
        {
            get { return null; }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region IBindingList members

        /// <summary>
        /// Handlers are stored in onListChanged, the field that OnListChanged invokes. This hides
        /// the base event, so subscribers must attach through this type.
        /// </summary>
        public new event ListChangedEventHandler ListChanged
        {
            add { onListChanged += value; }
            remove { onListChanged -= value; }
        }

        #endregion

        #region IBindingList members

        public void Clear()
        {
            throw new NotImplementedException();
        }

        bool IBindingList.IsSorted
        {
            get { throw new NotSupportedException(); }
        }


        ListSortDirection IBindingList.SortDirection
        {
            get { throw new NotSupportedException(); }
        }

        PropertyDescriptor IBindingList.SortProperty
        {
            get { throw new NotSupportedException(); }
        }


        void IBindingList.AddIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new NotSupportedException();
        }

        int IBindingList.Find(PropertyDescriptor property, object key)
        {
            throw new NotSupportedException();
        }

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        void IBindingList.RemoveSort()
        {
            throw new NotSupportedException();
        }

        object IBindingList.AddNew()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IBindingList Members


        public bool Contains(object value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A null value, or one that is not a T, gives -1, because the as-cast turns a non-T into
        /// null and List.IndexOf finds no null item.
        /// </summary>
        public int IndexOf(object value)
        {
            if (value != null)
            {
                return _list.IndexOf(value as T);
            }
            else
            {
                return -1;
            }
        }

        public void Insert(int index, object value)
        {
            throw new NotImplementedException();
        }

        public bool IsFixedSize
        {
            get { throw new NotImplementedException(); }
        }

        public void Remove(object value)
        {
            throw new NotImplementedException();
        }

        public int Add(object value)
        {
            throw new NotImplementedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read access through IList goes straight to _list, so grids can fetch rows by position.
        /// </summary>
        object IList.this[int index]
        {
            get { return _list[index]; }
            set { throw new NotImplementedException(); }
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotImplementedException();
        }

        public bool IsSynchronized
        {
            get { throw new NotImplementedException(); }
        }

        #endregion


        #region IXSearchParametersForBindingList members


        public XABindingList()
            : base()
        {

        }

        #endregion

    }
}
