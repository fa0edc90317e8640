/*
 * Abstract base that holds the print tags for one managed type and the subset a view shows.
 * Subclasses build the items through PopulateTagList, and ManagerType is set before each call.
 * Filter rebuilds the list from PopulateTagList(string.Empty) on every call. It then keeps the
 * items whose description contains the search text, sorts those matches, and removes the kinds
 * switched off by the ShowUDF, ShowTag and ShowLists flags. Each flag setter re-runs Filter with
 * the remembered text, and LoadNewType swaps the type and raises OnTagTypeChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Garrora.Printing.Shared.Tag {
    public abstract class TagManager : INotifyPropertyChanged {
        public abstract List<PrintTagItem> PopulateTagListFrom(Type t);
        public abstract List<PrintTagItem> PopulateTagList(string group);
        public abstract List<PrintTagItem> PopulateTagList(Type t, string group);
        public abstract bool IncludeTag(PropertyDescriptor pd);

        private List<PrintTagItem> _Tags;
        private BindingList<PrintTagItem> _DisplayTags;
        private bool _ShowAdvanceButton;
        private bool _EnableAdvanceMode;

        protected bool loadedFromService = false;
        public bool ShowUDF {
            get => _ShowUDF;
            set {
                // The event is raised and the list refiltered only when the value really changes.
                if (_ShowUDF != value) {
                    _ShowUDF = value;
                    PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("ShowUDF"));
                    Filter(CurrentFilter);
                }
            }
        }

        public bool ShowTag {
            get => _ShowTags;
            set {
                if(_ShowTags != value) {
                    _ShowTags = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowTag"));
                    Filter(CurrentFilter);
                }
            }
        }

        public bool ShowLists {
            get => _ShowLists;
            set {
                if (_ShowLists != value) {
                    _ShowLists = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowLists"));
                    Filter(CurrentFilter);
                }
            }
        }

        private bool _ShowUDF = true;
        private bool _ShowTags = true;
        private bool _ShowLists = true;
        /// <summary>
        /// Holds the last text passed to Filter, so toggling a flag re-applies the same search.
        /// </summary>
        private string CurrentFilter = "";

        /// <summary>
        /// Runs before the derived constructor body, so a PopulateTagList override called here can
        /// rely only on ManagerType and base state. Only this path passes a group; Filter and
        /// LoadNewType pass an empty one.
        /// </summary>
        public TagManager(Type objctType, string Group) {
            ManagerType = objctType;
            _Tags = new List<PrintTagItem>(PopulateTagList(Group));
            // BindingList wraps the list it is given, so DisplayTags and _Tags share one list
            // until Filter replaces them.
            DisplayTags = new BindingList<PrintTagItem>(_Tags);
            OnTagTypeChanged?.Invoke();
        }
        public TagManager() { }

        public List<PrintTagItem> Tags {
            get => _Tags;
            set {
                _Tags = value;
                PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("Tags"));
            }
        }

        public BindingList<PrintTagItem> DisplayTags {
            get => _DisplayTags;
            set {
                _DisplayTags = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayTags"));
            }
        }

        public Type ManagerType { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public delegate void OnTagTypeChangedHandler();
        public event OnTagTypeChangedHandler OnTagTypeChanged;

        public bool ShowAdvanceButton {
            get => _ShowAdvanceButton;
            set {
                _ShowAdvanceButton = value;
                PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("ShowAdvanceButton"));
            }
        }

        public bool EnableAdvanceMode {
            get => _EnableAdvanceMode;
            set {
                // Unlike the Show flags, the event and a refilter happen on every set, even when
                // the value is unchanged.
                _EnableAdvanceMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EnableAdvanceMode"));
                Filter(CurrentFilter);
            }
        }

        /// <summary>
        /// Repopulates with an empty group and resets DisplayTags to every item, with no search
        /// text or flags applied until the next Filter.
        /// </summary>
        public void LoadNewType(Type newType) {
            ManagerType = newType;
            _Tags = new List<PrintTagItem>(PopulateTagList(string.Empty));
            DisplayTags = new BindingList<PrintTagItem>(_Tags);
            OnTagTypeChanged?.Invoke();
        }
        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged events fire and only one
        /// refilter runs instead of one per flag.
        /// </summary>
        public void setFilterItems(bool tags, bool udf, bool list) {
            _ShowTags = tags;
            _ShowLists = list;
            _ShowUDF = udf;

            Filter(CurrentFilter);

        }
        private void SetVisibleItems(BindingList<PrintTagItem> items)
        {

            if (DisplayTags != null)
            {
                // Walks backwards so RemoveAt does not shift the items still to be visited. A list
                // is removed when ShowLists is false. A UDF is removed when ShowUDF is false. Any
                // other item is removed when ShowTag is false.
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    var tag = items[i];
                    if (tag.IsUDF() && !ShowUDF)
                    {
                        items.RemoveAt(i);
                    }
                    else if (!ShowTag && !tag.IsList() && !tag.IsUDF())
                    {
                        items.RemoveAt(i);
                    }
                    else if (tag.IsList() && !ShowLists)
                    {
                        items.RemoveAt(i);
                    }
                }
            }
        }

        public void Filter(string text) {
            CurrentFilter = text;
            // Starts from a fresh population each time, so items removed by an earlier filter come
            // back.
            _Tags = new List<PrintTagItem>(PopulateTagList(string.Empty));
            if (text != null && text.Length > 0) {
                List<PrintTagItem> tmp = new List<PrintTagItem>();
                foreach (var item in _Tags) {
                    // The match ignores case and is a substring match. For example, the text "ame"
                    // keeps "Name" and "Frame".
                    if (item.Description.ToLower().Contains(text.ToLower())) {
                        tmp.Add(item);
                    }
                }
                // Only the matches are sorted by Description. With no search text, the items stay
                // in population order.
                tmp.Sort((a, b) => {
                    return a.Description.CompareTo(b.Description);
                });
                DisplayTags = new BindingList<PrintTagItem>(tmp);
            }
            else {
                // Here DisplayTags wraps _Tags itself, so the removals made by SetVisibleItems
                // also take items out of Tags.
                DisplayTags = new BindingList<PrintTagItem>(_Tags);
            }

            // The kind flags are applied after the text match, whichever branch ran.
            SetVisibleItems(DisplayTags);
        }
    }
}
