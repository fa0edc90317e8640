/*
 * Keeps a read-only, bindable list of T items in two shared structures: a List in display order
 * and an ID-keyed Dictionary that points at the same items. Each item's IndexInList is meant to
 * match its position in the list. Init must run first: it stores the lists, the required property
 * names and the search criteria, then raises a reset event. Join merges another list's items and
 * names. RefreshCloudStatus and ReloadRows then replace single rows in place, under a lock on the
 * list, and raise ItemChanged events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Garrora.Interfaces;
using Garrora.Search;
using Core;

namespace Garrora.Data.X
{
  /// <summary>
  /// This class can be bound and is self loading
  /// </summary>
  public class XBindingList<T> : XBindingListBase, IBindingList, IXCustomTotals where T : XBase, new()
  {
    /// <summary>
    /// Hands out the internal list itself rather than a copy, so base-class code sees the same
    /// items in the same order.
    /// </summary>
    public override IList List => _list;

    private List<T> _list = null;
    /// <summary>
    /// Maps ID to the same object held in _list; ReloadObject reads IndexInList from this entry to
    /// find the slot in _list.
    /// </summary>
    private Dictionary<int,T> _dictionary = null;
    /// <summary>
    /// Criteria re-run by RefreshCloudStatus; when null, that method throws once it reaches the
    /// query.
    /// </summary>
    protected TSearchCriteriaGroup _searchGroup = null;
    protected List<string> _requiredProperties = null;
    protected HashSet<string> _requiredPropertiesHashes = null;

    /// <summary>
    /// Overload without search criteria; lists built this way cannot use RefreshCloudStatus.
    /// </summary>
    internal void Init(List<T> list, Dictionary<int, T> dictionary, List<string> requiredProperties)
    {
      Init(list, dictionary, null, requiredProperties);
    }

    internal void Init(List<T> list, Dictionary<int, T> dictionary, TSearchCriteriaGroup group, List<string> requiredProperties)
    {
      // References are stored, not copied, so _FieldNames and _requiredProperties end up as the
      // same list object. requiredProperties must be non-null, or the HashSet constructor throws.
      _dictionary = dictionary; 
      _list = list;
      _searchGroup = group;
      _requiredProperties = requiredProperties;
      _requiredPropertiesHashes = new HashSet<string>(_requiredProperties);

      _FieldNames = requiredProperties;
      _FieldNameHashes = _requiredPropertiesHashes;

      // Cloud status polling is enabled only when the configured database is SQL Server.
      cloudCheckOkForThisDBType = TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer;
      // Starting the clock at load time means the first status refresh waits five seconds.
      lastCloudStatusTimestamp = DateTime.Now;
      OnListChanged(resetEvent);
    }

    /// <summary>
    /// Merges another list into this one, creating empty containers first if this instance was
    /// never initialised. When a key already exists here, this list's item is kept. Example: this
    /// holds 1 and 2 and the other holds 2 and 3; only item 3 is appended, and Reindex gives it
    /// IndexInList 2.
    /// </summary>
    public void Join(XBindingList<T> bindingList)
    {
      if ( _dictionary == null )
        _dictionary = new Dictionary<int, T>();
      if ( _list == null )
        _list = new List<T>();
      if ( _requiredProperties == null )
        _requiredProperties = new List<string>();
      if ( _requiredPropertiesHashes == null )
        _requiredPropertiesHashes = new HashSet<string>();
      if ( _FieldNames == null )
        _FieldNames = new List<string>();
      if ( _FieldNameHashes == null )
        _FieldNameHashes = new HashSet<string>();

      {
        // Collects the IDs of newly added entries, so the list walk below appends only those items
        // and not the duplicates.
        HashSet<int> exisitingIDs = new HashSet<int>();
        foreach ( KeyValuePair<int, T> kvp in bindingList._dictionary )
        {
          if ( _dictionary.ContainsKey(kvp.Key) == false )
          {
            _dictionary.Add(kvp.Key, kvp.Value);
            exisitingIDs.Add(kvp.Value.ID);
          }
        }

        // Walks the other list instead of its dictionary so appended items keep that list's order.
        // Their IndexInList values are renumbered afterwards to match this list.
        foreach (T item in bindingList.List)
        {
          if(exisitingIDs.Contains(item.ID))
            _list.Add(item);
        }
        // Renumbers every item to its new position, which ReloadObject relies on when it replaces
        // rows.
        Reindex();

        // Adds name lists without repeats; when the two lists share one object after Init, the
        // later check finds the names already present.
        foreach (string requiredProperty in bindingList._requiredProperties)
        {
          if ( _requiredProperties.Contains(requiredProperty) == false )
            _requiredProperties.Add(requiredProperty);
        }

        foreach (string requiredProperty in bindingList._requiredPropertiesHashes)
        {
          if ( _requiredPropertiesHashes.Contains(requiredProperty) == false )
            _requiredPropertiesHashes.Add(requiredProperty);
        }

        foreach ( string fieldName in bindingList._FieldNames )
        {
          if ( _FieldNames.Contains(fieldName) == false )
            _FieldNames.Add(fieldName);
        }

        foreach ( string fieldName in bindingList._FieldNameHashes )
        {
          if ( _FieldNameHashes.Contains(fieldName) == false )
            _FieldNameHashes.Add(fieldName);
        }
      }
    }

    /// <summary>
    /// Expects Init or Join to have run, since only _list is null-checked; every item is disposed
    /// before the list is cleared.
    /// </summary>
    protected override void DisposeGeneric()
    {
      _requiredProperties.Clear();
      _requiredPropertiesHashes.Clear();
      _requiredProperties = null;
      _requiredPropertiesHashes = null;
      _searchGroup = null;
      _dictionary.Clear();
      if (_list != null)
      {
        foreach (T item in _list)
          item.Dispose();
        _list.Clear();
      }
    }

    protected override GarroraReportOptions GetPropertyReportOptionsAttrib(string propertyName)
    {
      return this.GetPropertyReportOptionsAttrib<T>(propertyName);
    }

    public string GetShardCustomTotalCellHint(string propertyName, XBase item, string displayFormat)
    {
      return this.GetShardCustomTotalCellHint<T>(propertyName, item, displayFormat);
    }

    /// <summary>
    /// Passes the whole _list to the generic helper, not only the filtered objects.
    /// </summary>
    public decimal GetCustomTotal(string propertyName, List<object> filteredObjects, string currentFilter)
    {
      return this.GetCustomTotal<T>(_list, propertyName, filteredObjects, currentFilter);
    }

    /// <summary>
    /// Returns false before Init or Join, when there is no hash set yet.
    /// </summary>
    public bool FieldVisible(string FieldName)
    {
      return _FieldNameHashes != null && _FieldNameHashes.Contains(FieldName);
    }

    /// <summary>
    /// A total counts as cached only if the filter stored for that property equals the current
    /// filter text.
    /// </summary>
    public bool IsCustomTotalCached(string propertyName, string currentFilter)
    {
      bool cached = false;
      if (lastFilterIDListBasedCustomTotal.ContainsKey(propertyName))
        cached = lastFilterIDListBasedCustomTotal[propertyName] == currentFilter;
      return cached;
    }

    /// <summary>
    /// Returns 0 when nothing is stored, so check IsCustomTotalCached first.
    /// </summary>
    public decimal GetCachedTotal(string propertyName)
    {
      decimal total = 0m;
      if (lastTotalIDListBasedCustomTotal.ContainsKey(propertyName))
        total = lastTotalIDListBasedCustomTotal[propertyName];
      return total;
    }

    private void Reindex()
    {
      int index = 0;
      foreach (T item in _list)
        item.IndexInList = index++;
    }

    public void RefreshCloudStatus()
    {
      if (Settings.JobSheets.XListsRefreshCloudStatus == false)
        return;

      //can't just look for IHasClourStatus as we may not actaully have require Skynet status in this List
      //Also we may have done the refresh a moment ago by loading another user so take a look at this time stamp
      if (cloudCheckOkForThisDBType
        && lastCloudStatusTimestamp != null && _requiredProperties.Contains("SkynetStatusFriendly")
        && typeof(T).GetInterfaces().Contains(typeof(IHasCloudStatus)))
      {
        // Example: loaded at 10:00:00, a call at 10:00:03 is 3000 ms and does nothing; a call at
        // 10:00:06 runs the refresh.
        if ((DateTime.Now - lastCloudStatusTimestamp.Value).TotalMilliseconds >= 5000d) // five seconds have passed
        {
          // A null timestamp fails the check above, so another call skips while this refresh is
          // running.
          lastCloudStatusTimestamp = null;
          try
          {
            // The finally block still restores the timestamp, so the exception reaches the caller
            // and a retry happens five seconds later.
            if (_searchGroup == null)
              throw new Exception("XBindingList.RefreshCloudStatus: _searchGroup is null.  Make sure all job list builders supply it in Init()");

            // Re-runs the original criteria but fetches only the version and status columns, keyed
            // by ID.
            var queryResults = new T().GetDictionary<T>(new List<string>() { "VersionNumber", "SkynetStatusFriendly" }, _searchGroup, "");
            // Same lock as ReloadRows, so two reloads never write into _list at the same time.
            lock (_list)
            {
              foreach (KeyValuePair<int, T> kvp in queryResults)
              {
                // Only rows already in this list whose status differs are reloaded; IDs that are
                // new in the query results are ignored.
                if (_dictionary.ContainsKey(kvp.Key) && ((IHasCloudStatus)_dictionary[kvp.Key]).SkynetStatus != ((IHasCloudStatus)kvp.Value).SkynetStatus)
                  ReloadObject(kvp.Key);
              }
            }
          }
          finally
          {
            lastCloudStatusTimestamp = DateTime.Now;
          }
        }
      }
    }

    /// <summary>
    /// to be used when triggered by WCF
    /// </summary>
    public void ReloadRows(List<int> ids)
    {
      lock (_list)
      {
        foreach (int id in ids)
          ReloadObject(id);
      }
    }

    /// <summary>
    /// Fetches a fresh copy with the required properties. A null result leaves the old row in
    /// place. Otherwise the new object takes over the old slot in both the dictionary and the list.
    /// </summary>
    protected void ReloadObject(int ID)
    {
      if (_dictionary.ContainsKey(ID))
      {
        T obj = new T().GetFromDB<T>(_requiredProperties, new T().GetSearchIDFieldName, ID);
        if (obj != null)
        {
          int index = _dictionary[ID].IndexInList;
          obj.IndexInList = index;
          _dictionary[ID] = obj;
          _list[index] = obj;
          // Tells bound controls which row to repaint.
          OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }
      }
    }

    public T this[int index]
    {
      get
      {
        return _list[index];
      }
      // Writes only to _list: the dictionary, IndexInList and listeners are not updated.
      set
      {
        _list[index] = value;
      }
    }

    /// <summary>
    /// Typed Remove and Add change only _list; no ListChanged event is raised and the dictionary
    /// keeps its entries.
    /// </summary>
    public void Remove(T value)
    {
      _list.Remove(value);
    }

    public void Add(T value)
    {
      _list.Add(value);
    }

    /// <summary>
    /// Calls the handlers stored by the ListChanged accessors, if any are attached.
    /// </summary>
    public virtual void OnListChanged(ListChangedEventArgs ev)
    {
      if (onListChanged != null)
        onListChanged(this, ev);
    }

    public bool IsReadOnly
    {
      get { return true; }
    }

    bool IBindingList.AllowEdit
    {
      get { return false; }
    }

    bool IBindingList.AllowNew
    {
      get { return false; }
    }

    bool IBindingList.AllowRemove
    {
      // AllowRemove is false, since the object-typed Remove and RemoveAt throw.
      get { return false; }
    }

    /// <summary>
    /// True because Init raises reset events and ReloadObject raises ItemChanged events.
    /// </summary>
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

    /// <summary>
    /// Reports 0 before Init instead of throwing.
    /// </summary>
    public override int Count => (_list == null) ? 0 : _list.Count;

    /// <summary>
    /// Internal code locks on _list itself, not on this value.
    /// </summary>
    public object SyncRoot { get { return null; } }

    public System.Collections.IEnumerator GetEnumerator()
    {
      return _list.GetEnumerator();
    }

    /// <summary>
    /// Handlers are kept in the base-class delegate that OnListChanged invokes.
    /// </summary>
    public event ListChangedEventHandler ListChanged
    {
      add { onListChanged += value; }
      remove { onListChanged -= value; }

    }

    public void Clear()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Sorting and searching members throw, matching SupportsSorting and SupportsSearching
    /// returning false.
    /// </summary>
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

    public bool Contains(object value)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// A value that is not a T becomes null through as, so it is looked up as null and normally
    /// gives -1.
    /// </summary>
    public int IndexOf(object value)
    {
      if (value != null)
        return _list.IndexOf(value as T);
      else
        return -1;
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
    /// Reads go straight to _list; writes through the untyped indexer throw.
    /// </summary>
    object IList.this[int index]
    {
      get
      {
        return _list[index];
      }
      set
      {
        throw new NotImplementedException();
      }
    }

    public void CopyTo(Array array, int index)
    {
      throw new NotImplementedException();
    }

    public bool IsSynchronized
    {
      get { throw new NotImplementedException(); }
    }
  }
}
