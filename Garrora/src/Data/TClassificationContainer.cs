/*
 * Holds the classification links attached to one record and exposes them to component-model
 * binding as extra read-only properties. The private constructor either keeps a caller's X link
 * list or loads links for the main and extra tables, then adds a new unsaved link to the second
 * list for each default classification not yet present. Name lookups, value checks, Cancel and
 * Clone work over these lists. The ClassificationProvider attribute sends TypeDescriptor queries
 * to ClassificationTypeDescriptor, which takes its property set from a per-connection cache. Each
 * MyPropertyDescriptor rebuilds a TClassificationValues wrapper from matching links on every read,
 * giving typed values or a joined string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Garrora.Interfaces;

namespace Garrora.Data
{
    /// <summary>
    /// Plain holder: both IDs start at -1 and ParentClassifications at an empty string until they
    /// are assigned.
    /// </summary>
    public class TClassificationLinkInfo
    {
        public int ID = -1;
        public int ClassificationID = -1;
        public string ParentClassifications = "";
    }

    /// <summary>
    /// Names one extra table and row. The constructor loads that pair's links into both lists, and
    /// the type descriptor turns its Table into a property-name prefix.
    /// </summary>
    public class TableIDPair
    {
        public eClassificationTableName Table { get; set; }
        public int TableID { get; set; }
    }

    [TypeDescriptionProvider(typeof(ClassificationProvider))]
    public class TClassificationContainer
    {
        private eClassificationTableName _tableName;
        public eClassificationTableName TableName => _tableName;

        /// <summary>
        /// Null unless a constructor receives extra tables; ClassificationProvider reads only each
        /// pair's Table, not its TableID.
        /// </summary>
        public List<TableIDPair> ExtraTables { get; private set; }

        /// <summary>
        /// Row ID or, for the Address table, a grouping value. New default links for Address get
        /// ForeignID 0 and ForeignGrouping set to this; links for other tables get ForeignID set to
        /// it.
        /// </summary>
        private int _tableID;
        /// <summary>
        /// Copied onto every link in ClassificationsIncludingDefaults. MyPropertyDescriptor reads
        /// values through this object's own container rather than through this container's lists.
        /// </summary>
        public TBase ParentObject;

        /// <summary>
        /// Set only by the constructor taking X links; when true the two TClassificationLink lists
        /// stay null and only _XClassifications is filled.
        /// </summary>
        private bool IsX;
        /// <summary>
        /// In X mode the caller's list is stored as given, with no database load and no default
        /// links added.
        /// </summary>
        private List<Garrora.Data.X.XClassificationLink> _XClassifications;
        private List<TClassificationLink> _Classifications;     //holds all the classifications (including 'defaults' actually stored in database)
        private List<TClassificationLink> _ClassificationsIncludingDefaults;        //holds any classifications thats shouldnt be shown by default (mostly extra ones from xeropage) + 'defaults' actually stored in database

        /// <summary>
        /// Reverts only links that report SomethingChangedDeep, in either list. X links are not
        /// touched, and a null list, as in X mode or after the parameterless constructor, is
        /// skipped.
        /// </summary>
        public void Cancel()
        {
            if (_Classifications != null)
            {
                foreach (TClassificationLink link in _Classifications)
                {
                    if (link.SomethingChangedDeep)
                        link.Cancel();
                }
            }

            if (_ClassificationsIncludingDefaults != null)
            {
                foreach (TClassificationLink link in _ClassificationsIncludingDefaults)
                {
                    if (link.SomethingChangedDeep)
                        link.Cancel();
                }
            }
        }

        public TClassificationContainer Clone()
        {
            // MemberwiseClone copies field references, so the copy at first shares both lists, the
            // X list and ParentObject with this container.
            TClassificationContainer ret = (TClassificationContainer)this.MemberwiseClone();

            // When either list is null the shallow copy is returned as is, still sharing whatever
            // lists are set.
            if (this._Classifications == null || this._ClassificationsIncludingDefaults == null)
                return ret;

            // Each link is replaced by its Clone() in fresh lists, which then replace the shared
            // ones on the copy; _XClassifications is not cloned and stays shared.
            List<TClassificationLink> cLs = new List<TClassificationLink>();
            foreach (TClassificationLink cl in this.Classifications)
            {
                cLs.Add(cl.Clone());
            }
            List<TClassificationLink> cLis = new List<TClassificationLink>();
            foreach (TClassificationLink cl in this.ClassificationsIncludingDefaults)
            {
                cLis.Add(cl.Clone());
            }

            // Note the argument order: the including-defaults list comes first.
            ret.SetClonedClassificationLists(cLis, cLs);

            return ret;
        }

        /// <summary>
        /// Replaces both lists by reference, without copying; the parameters take the
        /// including-defaults list first, then the plain one.
        /// </summary>
        public void SetClonedClassificationLists(List<TClassificationLink> classificationsIncludingDefaults, List<TClassificationLink> classifications)
        {
            this._Classifications = classifications;
            this._ClassificationsIncludingDefaults = classificationsIncludingDefaults;
        }

        public List<Garrora.Data.X.XClassificationLink> XClassifications => _XClassifications;
        /// <summary>
        /// Classifications holds only links loaded by GetList for the main and extra tables.
        /// Default links added by the constructor or CheckForNewDefaultClassifications appear only
        /// in ClassificationsIncludingDefaults, and both are null in X mode.
        /// </summary>
        public List<TClassificationLink> Classifications => _Classifications;
        public List<TClassificationLink> ClassificationsIncludingDefaults => _ClassificationsIncludingDefaults;

        /// <summary>
        /// Returns the position in ClassificationsIncludingDefaults of the first link whose
        /// ParentClassificationDescription equals name exactly (case-sensitive), or -1. For
        /// example, links described "Colour" then "Size" with name "Size" give 1.
        /// </summary>
        public int GetClassificationIndexFromName(string name)
        {
            int ret = -1;

            for (int j = 0; j < this.ClassificationsIncludingDefaults.Count; j++)
            {
                TClassificationLink cl = this.ClassificationsIncludingDefaults[j];
                if (cl.ParentClassificationDescription == name)
                {
                    ret = j;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds a key from the first matching link's ClassificationID: a match with
        /// ClassificationID 42 gives "C__42", and no match gives an empty string.
        /// </summary>
        public string GetencodedClassificationName(string name)
        {
            string ret = "";

            for (int j = 0; j < this.ClassificationsIncludingDefaults.Count; j++)
            {
                TClassificationLink cl = this.ClassificationsIncludingDefaults[j];
                if (cl.ParentClassificationDescription == name)
                {
                    ret = "C__" + cl.ClassificationID.ToString();
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the FreeType of the first matching link's ParentClassification and falls back to
        /// Text when no description matches.
        /// </summary>
        public eClassificationFreeType GetClassificationType(string name)
        {
            eClassificationFreeType ret = eClassificationFreeType.Text;
            for (int j = 0; j < this.ClassificationsIncludingDefaults.Count; j++)
            {
                TClassificationLink cl = this.ClassificationsIncludingDefaults[j];
                if (cl.ParentClassificationDescription == name)
                {
                    ret = cl.ParentClassification.FreeType;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Adds a new link for each default classification of this table that no link in
        /// ClassificationsIncludingDefaults has as its ParentClassification, and does nothing when
        /// that list is null. Here only MemoText, Text and Number defaults get DefaultValue copied,
        /// while the constructor also copies YesNo and DateTime.
        /// </summary>
        public void CheckForNewDefaultClassifications()
        {
            if (this._ClassificationsIncludingDefaults != null)
            {
                // Uses the enum overload of GetDefaultList, not the string overload with the
                // requireShowByDefault flag that the constructor calls.
                List<TClassification> c = TClassification.GetDefaultList(this._tableName);

                foreach (TClassification classification in c)
                {
                    // The search is linear for each default, so the cost grows as defaults times
                    // links.
                    bool foundit = false;

                    foreach (TClassificationLink link in this._ClassificationsIncludingDefaults)
                    {
                        if (link.ParentClassification.ID == classification.ID)
                        {
                            foundit = true;
                            break;
                        }
                    }

                    if (!foundit)
                    {
                        TClassificationLink link = new TClassificationLink();
                        link.Add(false);
                        link.ClassificationID = classification.ID;
                        // With _tableID 15, an Address link gets ForeignID 0 and ForeignGrouping
                        // 15, and any other table gets ForeignID 15.
                        if (this._tableName == eClassificationTableName.Address)
                        {
                            link.ForeignID = 0;
                            link.ForeignGrouping = this._tableID;
                        }
                        else
                        {
                            link.ForeignID = this._tableID;
                        }
                        link.ForeignTable = this._tableName;
                        link.ParentObject = this.ParentObject;
                        // Privilege checks are turned off on the parent object while the link is
                        // set up and turned back on after. A null ParentObject is skipped.
                        if (link.ParentObject != null)
                            link.ParentObject.UsePrivilegesForThisObject = false;

                        if (classification.FreeType == eClassificationFreeType.MemoText || classification.FreeType == eClassificationFreeType.Text || classification.FreeType == eClassificationFreeType.Number)
                        {
                            link.UserValue = classification.DefaultValue;
                        }
                        // Cleared after the IDs and UserValue are assigned, so the new link starts
                        // unmarked even though those setters ran on it.
                        link.SomethingChanged = false;
                        this._ClassificationsIncludingDefaults.Add(link);

                        // Privileges are switched back on unconditionally, not restored to an
                        // earlier value.
                        if (link.ParentObject != null)
                            link.ParentObject.UsePrivilegesForThisObject = true;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves every list, the table name and ParentObject at their defaults; the list accessors
        /// then return null.
        /// </summary>
        public TClassificationContainer()
        {

        }

        /// <summary>
        /// Sets requireShowByDefaultInDefaultList to true and passes no extra tables.
        /// </summary>
        public TClassificationContainer(TBase parent, eClassificationTableName tableName, int tableIDorGrouping)
            : this(parent, tableName, tableIDorGrouping, true)
        {

        }


        public TClassificationContainer(TBase parent, eClassificationTableName tableName, int tableIDorGrouping, List<TableIDPair> extraTables)
            : this(parent, tableName, tableIDorGrouping, true, extraTables)
        {

        }

        public TClassificationContainer(TBase parent, eClassificationTableName tableName, int tableIDorGrouping, bool requireShowByDefaultInDefaultList)
            : this(parent, tableName, tableIDorGrouping, requireShowByDefaultInDefaultList, null)
        {

        }

        /// <summary>
        /// Every non-X public constructor ends here and passes no X links.
        /// </summary>
        public TClassificationContainer(TBase parent, eClassificationTableName tableName, int tableIDorGrouping, bool requireShowByDefaultInDefaultList, List<TableIDPair> extraTables)
            : this(parent, tableName, tableIDorGrouping, requireShowByDefaultInDefaultList, extraTables, null, false)
        {

        }

        /// <summary>
        /// X mode: no parent, table ID 0 and no database load; the given list is used directly.
        /// </summary>
        public TClassificationContainer(List<Garrora.Data.X.XClassificationLink> xclassificationlinks, eClassificationTableName tableName)
            : this(null, tableName, 0, false, null, xclassificationlinks, true)
        {

        }

        private TClassificationContainer(TBase parent, eClassificationTableName tableName, int tableIDorGrouping, bool requireShowByDefaultInDefaultList, List<TableIDPair> extraTables, List<Garrora.Data.X.XClassificationLink> xclassificationlinks, bool isX)
        {
            _tableName = tableName;
            _tableID = tableIDorGrouping;

            this.ExtraTables = extraTables;

            ParentObject = parent;

            IsX = isX;
            if (IsX)
            {
                _XClassifications = xclassificationlinks;
            }
            else
            {
                // InheritFrom starts with empty lists and, further down, gets no default links.
                if (tableName == eClassificationTableName.InheritFrom)
                {
                    _Classifications = new List<TClassificationLink>();
                    _ClassificationsIncludingDefaults = new List<TClassificationLink>();
                }
                else
                {
                    // Each list is filled by its own GetList call rather than one list being
                    // copied into the other.
                    _Classifications = TClassificationLink.GetList(tableName, tableIDorGrouping);
                    _ClassificationsIncludingDefaults = TClassificationLink.GetList(tableName, tableIDorGrouping);
                }

                // Extra tables append to both lists in the order given, after the main table's
                // links.
                if (extraTables != null)
                {
                    foreach (TableIDPair pair in ExtraTables)
                    {
                        this._Classifications.AddRange(TClassificationLink.GetList(pair.Table, pair.TableID));
                        this._ClassificationsIncludingDefaults.AddRange(TClassificationLink.GetList(pair.Table, pair.TableID));
                    }
                }

                // ParentObject is set here only on the links in the including-defaults list.
                foreach (TClassificationLink classificationLink in _ClassificationsIncludingDefaults)
                {
                    classificationLink.ParentObject = this.ParentObject;
                }

                if (tableName != eClassificationTableName.InheritFrom)
                {
                    // requireShowByDefaultInDefaultList is passed to GetDefaultList together with
                    // the table name as a string.
                    List<TClassification> defaults = TClassification.GetDefaultList(tableName.ToString(),requireShowByDefaultInDefaultList);

                    foreach (TClassification classification in defaults)
                    {
                        // A default is skipped when any loaded link, including those from extra
                        // tables, already has it as its ParentClassification.
                        if (_ClassificationsIncludingDefaults.Find(delegate (TClassificationLink o) { return o.ParentClassification.ID == classification.ID; }) == null)
                        {
                            TClassificationLink link = new TClassificationLink();
                            // ParentObject is assigned before privileges are lowered and before
                            // Add(false), unlike CheckForNewDefaultClassifications, which sets it
                            // after the foreign keys.
                            link.ParentObject = ParentObject;

                            if (link.ParentObject != null)
                                link.ParentObject.UsePrivilegesForThisObject = false;

                            link.Add(false);
                            // SetInitialClassificationID is used here, where
                            // CheckForNewDefaultClassifications assigns the ClassificationID
                            // property.
                            link.SetInitialClassificationID(classification.ID);

                            if (tableName == eClassificationTableName.Address)
                            {
                                link.ForeignID = 0;
                                link.ForeignGrouping = tableIDorGrouping;
                            }
                            else
                            {
                                link.ForeignID = tableIDorGrouping;
                            }

                            link.ForeignTable = tableName;

                            // Five free types get their DefaultValue here: MemoText, Text, Number,
                            // YesNo and DateTime.
                            if ((classification.FreeType == eClassificationFreeType.MemoText) || (classification.FreeType == eClassificationFreeType.Text) || (classification.FreeType == eClassificationFreeType.Number) || (classification.FreeType == eClassificationFreeType.YesNo) || (classification.FreeType == eClassificationFreeType.DateTime))
                            {
                                link.UserValue = classification.DefaultValue;
                            }
                            link.SomethingChanged = false;
                            _ClassificationsIncludingDefaults.Add(link);

                            if (link.ParentObject != null)
                                link.ParentObject.UsePrivilegesForThisObject = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds unsaved default links for a table with no owning record: ForeignID 0 and, for
        /// Address, ForeignGrouping 0. No ParentObject is set, and InheritFrom gives an empty list.
        /// </summary>
        public static List<TClassificationLink> GetDefaultClassifications(eClassificationTableName tableName)
        {
            List<TClassificationLink> l = new List<TClassificationLink>();

            if (tableName != eClassificationTableName.InheritFrom)
            {
                List<TClassification> defaults = TClassification.GetDefaultList(tableName.ToString(),true);

                foreach (TClassification classification in defaults)
                {
                    // Skips a default whose ID is already the ParentClassification of a link built
                    // earlier in this loop, so repeated IDs in the default list give one link.
                    if (l.Find(delegate (TClassificationLink o) { return o.ParentClassification.ID == classification.ID; }) == null)
                    {
                        TClassificationLink link = new TClassificationLink();
                        link.Add(false);
                        link.SetInitialClassificationID(classification.ID);

                        if (tableName == eClassificationTableName.Address)
                        {
                            link.ForeignID = 0;
                            link.ForeignGrouping = 0;
                        }
                        else
                        {
                            link.ForeignID = 0;
                        }

                        link.ForeignTable = tableName;

                        // Only MemoText, Text and Number get their DefaultValue here.
                        if ((classification.FreeType == eClassificationFreeType.MemoText) || (classification.FreeType == eClassificationFreeType.Text) || (classification.FreeType == eClassificationFreeType.Number))
                        {
                            link.UserValue = classification.DefaultValue;
                        }
                        link.SomethingChanged = false;
                        l.Add(link);
                    }
                }
            }

            return l;
        }

        public bool HasClassificationValue(TClassification classification)
        {
            return HasClassificationValue(classification.ID);
        }

        /// <summary>
        /// Scans Classifications only, not the including-defaults list. A link matches when its
        /// Classification ID equals classificationID or when its ParentClassifications text
        /// contains that ID wrapped in pipes. For example, "|3|7|" with ID 7 matches through "|7|",
        /// while ID 1 against "|12|" does not, because "|1|" is not a substring.
        /// </summary>
        public bool HasClassificationValue(int classificationID)
        {
            bool ret = false;

            foreach (TClassificationLink linker in this.Classifications)
            {
                if (linker.Classification.ID == classificationID)
                {
                    ret = true;
                    break;
                }
                else
                {
                    if (linker.Classification.ParentClassifications.Contains("|" + classificationID.ToString() + "|"))
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the Classification of each link in Classifications whose ParentClassification
        /// has the same ID as the argument, in list order; links that exist only in the defaults
        /// list are not included.
        /// </summary>
        public List<TClassification> Values(TClassification parentClassification)
        {
            List<TClassification> l = new List<TClassification>();

            foreach (TClassificationLink linker in Classifications)
            {
                if (linker.ParentClassification.ID == parentClassification.ID)
                {
                    l.Add(linker.Classification);
                }
            }

            return l;
        }

        /// <summary>
        /// Wraps the links for one parent classification, either X links or ordinary links; the X
        /// list is used whenever it is non-null.
        /// </summary>
        public class TClassificationValues
        {
            private List<TClassificationLink> _links;
            private List<Garrora.Data.X.XClassificationLink> _xlinks;

            public TClassificationValues(List<TClassificationLink> links)
            {
                _links = links;
            }

            public TClassificationValues(List<Garrora.Data.X.XClassificationLink> xlinks)
            {
                _xlinks = xlinks;
            }

            /// <summary>
            /// Each typed getter gives a value only when exactly one link is wrapped, its UserValue
            /// is non-null and Convert succeeds. Zero or several links, a null value or a
            /// conversion exception all give null. For example, a single link holding "true" gives
            /// true, while "maybe" throws a FormatException that is caught, so the result is null.
            /// </summary>
            public bool? ValueBoolean
            {
                get
                {
                    if (_xlinks != null)
                    {
                        if (_xlinks.Count == 1)
                        {
                            if (_xlinks[0].UserValue != null)
                            {
                                try
                                {
                                    return Convert.ToBoolean(_xlinks[0].UserValue);
                                }
                                catch
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        if (_links.Count == 1)
                        {
                            if (_links[0].UserValue != null)
                            {
                                try
                                {
                                    return Convert.ToBoolean(_links[0].UserValue);
                                }
                                catch
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            /// <summary>
            /// Convert.ToDateTime parses string input with the current culture, so the same text
            /// can convert differently under another culture.
            /// </summary>
            public DateTime? ValueDateTime
            {
                get
                {
                    if (_xlinks != null)
                    {
                        if (_xlinks.Count == 1)
                        {
                            if (_xlinks[0].UserValue != null)
                            {
                                try
                                {
                                    return Convert.ToDateTime(_xlinks[0].UserValue);
                                }
                                catch
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        if (_links.Count == 1)
                        {
                            if (_links[0].UserValue != null)
                            {
                                try
                                {
                                    return Convert.ToDateTime(_links[0].UserValue);
                                }
                                catch
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            /// <summary>
            /// Convert.ToInt32 of "42" gives 42; a value outside Int32's range throws an
            /// OverflowException, which the catch turns into null.
            /// </summary>
            public Int32? ValueInteger
            {
                get
                {
                    if (_xlinks != null)
                    {
                        if (_xlinks.Count == 1)
                        {
                            if (_xlinks[0].UserValue != null)
                            {
                                try
                                {
                                    return Convert.ToInt32(_xlinks[0].UserValue);
                                }
                                catch
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        if (_links.Count == 1)
                        {
                            if (_links[0].UserValue != null)
                            {
                                try
                                {
                                    return Convert.ToInt32(_links[0].UserValue);
                                }
                                catch
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            /// <summary>
            /// Convert.ToDecimal, like the date getter, follows the current culture for string
            /// input.
            /// </summary>
            public decimal? ValueDecimal
            {
                get
                {
                    if (_xlinks != null)
                    {
                        if (_xlinks.Count == 1)
                        {
                            if (_xlinks[0].UserValue != null)
                            {
                                try
                                {
                                    return Convert.ToDecimal(_xlinks[0].UserValue);
                                }
                                catch
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        if (_links.Count == 1)
                        {
                            if (_links[0].UserValue != null)
                            {
                                try
                                {
                                    return Convert.ToDecimal(_links[0].UserValue);
                                }
                                catch
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            /// <summary>
            /// Joins the display text of every wrapped link with ", ". Free and FreeMulti links add
            /// UserValueAsText; other links add their Classification's Description only when
            /// ParentID is non-zero and the description is non-empty. For example, a Free link
            /// "abc", a listed "Red" with ParentID 5 and a listed entry with ParentID 0 give "abc,
            /// Red".
            /// </summary>
            public string ValuesString
            {
                get
                {
                    string ret = "";

                    if (_xlinks != null)
                    {
                        foreach (Garrora.Data.X.XClassificationLink link in _xlinks)
                        {
                            // X links compare ClassificationType with the strings "Free" and
                            // "FreeMulti", while ordinary links compare enum values.
                            if ((link.Classification.ClassificationType == "Free") || (link.Classification.ClassificationType == "FreeMulti"))
                            {
                                // While ret is still empty, an empty UserValueAsText leaves it
                                // empty, so the next value starts the string without a leading
                                // separator.
                                if (ret == "")
                                    ret = link.UserValueAsText;
                                else
                                    ret = ret + ", " + link.UserValueAsText;
                            }
                            else
                            {
                                string x = link.Classification.Description;
                                if (link.Classification.ParentID == 0)
                                    x = "";

                                if (x != "")
                                {
                                    if (ret == "")
                                        ret = link.Classification.Description;
                                    else
                                        ret = ret + ", " + link.Classification.Description;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (TClassificationLink link in _links)
                        {
                            if ((link.Classification.ClassificationType == eClassificationType.Free) || (link.Classification.ClassificationType == eClassificationType.FreeMulti))
                            {
                                if (ret == "")
                                    ret = link.UserValueAsText;
                                else
                                    ret = ret + ", " + link.UserValueAsText;
                            }
                            else
                            {
                                string x = link.Classification.Description;
                                if (link.Classification.ParentID == 0)
                                    x = "";

                                if (x != "")
                                {
                                    if (ret == "")
                                        ret = link.Classification.Description;
                                    else
                                        ret = ret + ", " + link.Classification.Description;
                                }
                            }
                        }
                    }
                    return ret;
                }
            }

            /// <summary>
            /// Returns the joined text, so code that formats the wrapper through ToString shows the
            /// values rather than the type name.
            /// </summary>
            public override string ToString()
            {
                return ValuesString;
            }
        }

        #region Classification Provider
        /// <summary>
        /// Registered on TClassificationContainer by the TypeDescriptionProvider attribute, so
        /// TypeDescriptor calls for the type and its instances come here.
        /// </summary>
        private class ClassificationProvider : TypeDescriptionProvider
        {
            private TypeDescriptionProvider _baseProvider;

            public ClassificationProvider() :
                base()
            {
                // This is the ParentObject for the class (ie. TClassificationContainer)
                _baseProvider = TypeDescriptor.GetProvider(typeof(TClassificationContainer));
            }

            /// <summary>
            /// Creates a fresh descriptor on each call, wrapping the base provider's descriptor for
            /// the type. Only a TClassificationContainer instance sets TableName and
            /// ExtraTableNames; otherwise TableName keeps its enum default and ExtraTableNames
            /// stays null, so no extra prefixes are used.
            /// </summary>
            public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
            {
                ClassificationTypeDescriptor ret = new ClassificationTypeDescriptor(_baseProvider.GetTypeDescriptor(objectType));

                if (instance is TClassificationContainer)
                {
                    ret.TableName = ((TClassificationContainer)instance).TableName;
                    // Only each pair's Table is copied; its TableID is dropped.
                    ret.ExtraTableNames = new List<eClassificationTableName>();
                    if (((TClassificationContainer)instance).ExtraTables != null)
                    { 
                        foreach (TableIDPair pair in ((TClassificationContainer)instance).ExtraTables)
                        {
                            ret.ExtraTableNames.Add(pair.Table);
                        }
                    }
                }

                return ret;
            }
        }

        public class ClassificationTypeDescriptor : CustomTypeDescriptor
        {
            public eClassificationTableName TableName;
            public List<eClassificationTableName> ExtraTableNames; 
            /// <summary>
            /// Static: filled once from the attributes of the first GetProperties call, then reused
            /// for every descriptor and every later attribute filter.
            /// </summary>
            public static PropertyDescriptorCollection baseProps;

            public ClassificationTypeDescriptor(ICustomTypeDescriptor parent)
                : base(parent)
            {
            }

            public override PropertyDescriptorCollection GetProperties()
            {
                // Passes an empty attribute array, so both overloads share one path.
                return GetProperties(new Attribute[] { });
            }

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                if (baseProps == null)
                {
                    baseProps = base.GetProperties(attributes);
                }

                List<ClassificationPropertyDescriptorCache.TablePrefixPair> extraTablesList = new List<ClassificationPropertyDescriptorCache.TablePrefixPair>();

                if (ExtraTableNames != null)
                {
                    foreach (eClassificationTableName name in ExtraTableNames)
                    {
                        // Each extra table gets its name plus "__" as its prefix; for example,
                        // Address becomes "Address__".
                        extraTablesList.Add(new ClassificationPropertyDescriptorCache.TablePrefixPair(name, name.ToString() + "__"));
                    }
                }

                // The final collection comes from the connection-specific cache of the current
                // context, which is given the main table name, the extra prefixes and baseProps.
                return TContext.Current.ConnectionSpecificData.ClassificationPropertyDescriptorCache.GetPropertyDescriptorCollection(this.TableName, extraTablesList, baseProps);
            }
        }

        /// <summary>
        /// Create the property descriptors
        /// This creates a new property that doesn't exist in the DB
        /// </summary>
        public class MyPropertyDescriptor : PropertyDescriptor
        {
            /// <summary>
            /// _classificationID selects links whose ParentClassification has this ID; _v holds the
            /// last built wrapper and is overwritten by each GetValue.
            /// </summary>
            private string _propertyName;
            private int _classificationID;
            private TClassificationValues _v;

            public MyPropertyDescriptor(int classificationID, string propertyName, Attribute[] attributes)
               : base(propertyName, attributes)
            {
                _classificationID = classificationID;
                _propertyName = propertyName;
            }
             
            public override bool IsBrowsable { get { return true; } }
            public override bool ShouldSerializeValue(object component) { return true; }
            /// <summary>
            /// The property is read-only: SetValue and ResetValue ignore calls, and CanResetValue
            /// returns false.
            /// </summary>
            public override void SetValue(object component, object value) { }  // Do not set anything
            public override void ResetValue(object component) { } // do not reset anything
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Picks the source list by mode. With X links it keeps those whose
            /// ParentClassification is non-null and has _classificationID. Otherwise it reads
            /// ClassificationsIncludingDefaults from the ClassificationContainer of the
            /// ParentObject, which must implement IHasClassifications; when it does not, _v is left
            /// as it was.
            /// </summary>
            private void _BuildValue(object component)
            {
                if (((TClassificationContainer)component).XClassifications != null)
                {
                    _v = new TClassificationValues(((TClassificationContainer)component).XClassifications.FindAll(delegate (Garrora.Data.X.XClassificationLink o) { return (o.ParentClassification != null) && (o.ParentClassification.ID == _classificationID); }));
                }
                else
                {
                    if (((TClassificationContainer)component).ParentObject is IHasClassifications)
                    {
                        _v = null;
                        List<TClassificationLink> l = new List<TClassificationLink>();

                        foreach (TClassificationLink classificationLink in ((IHasClassifications)((TClassificationContainer)component).ParentObject).ClassificationContainer.ClassificationsIncludingDefaults)
                        {
                            if (classificationLink.ParentClassification.ID == _classificationID)
                            {
                                l.Add(classificationLink);
                            }
                        }
                        _v = new TClassificationValues(l);

                    }
                }
            }

            /// <summary>
            /// Rebuilds on every call, so the wrapper reflects the links as they are at read time.
            /// The component must be a TClassificationContainer, or the cast throws an
            /// InvalidCastException.
            /// </summary>
            public override object GetValue(object component)
            {
                _BuildValue(component);
                return _v;
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            /// <summary>
            /// The property type is the wrapper, whose ToString yields the joined text.
            /// </summary>
            public override Type PropertyType { get { return typeof(TClassificationContainer.TClassificationValues); } }
            public override bool IsReadOnly { get { return true; } }
            public override Type ComponentType { get { return typeof(TClassificationContainer); } }
        }
        #endregion
    }
}
