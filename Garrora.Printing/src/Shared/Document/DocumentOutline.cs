/*
 * Holds a printable document model: main and auxiliary pages of entities, named styles, image
 * resources, value converters, scripts and component templates, which are saved and loaded with
 * XmlSerializer. After loading, PostConstructor must run before use. It hooks each main-page
 * entity's style event, picks or creates the active page, flags the auxiliary pages, resets page
 * parents and finishes table setup. Styles are resolved by splitting a space-separated class
 * string, looking up each class by its Class value, and merging the matches. Raising a UI update
 * also sets IsDirty, because the constructor subscribes its own handler to that event.
 */
using Garrora.Printing.Scripting;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Converters;
using Garrora.Printing.Shared.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using Document = Garrora.Printing.Shared.Document;

namespace Garrora.Printing.Shared.Document
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read these derived types when they appear in members
    /// declared with a base type.
    /// </summary>
    [XmlInclude(typeof(ImageResource))]
    [XmlInclude(typeof(StringToImageValueConverter))]
    [XmlInclude(typeof(StringToStringValueConverter))]
    [XmlInclude(typeof(MultiStringToStringValueConverter))]
    [XmlInclude(typeof(StringSequenceRangeValueConverter))]
    public class DocumentOutline:IDisposable, INotifyPropertyChanged
    {
        public static string DOCUMENT_EXT = ".cpc";
        /// <summary>
        /// Built once when the type is initialized, giving "Garrora Print Certificate
        /// (*.cpc)|*.cpc". Assigning DOCUMENT_EXT later does not change this string.
        /// </summary>
        public static string FILE_SAVE_DIALOG = string.Format("Garrora Print Certificate (*{0})|*{0}", DOCUMENT_EXT);
        public enum eDocumentType
        {
            Document,
            Component
        }

        //------------------------------------------
        public delegate void UIUpdateRequestedHandlder();
        /// <summary>
        /// The constructor attaches DocumentOutline_OnUIUpdatedReqeusted, so any raise of this
        /// event marks the document dirty before or alongside outside listeners.
        /// </summary>
        public event UIUpdateRequestedHandlder OnUIUpdatedReqeusted;

        public delegate void OnDocumentRootDataTypeChangedHandler(Type newType);
        public event OnDocumentRootDataTypeChangedHandler OnDocumentRootDataTypeChanged;

        public delegate void OnStyleAddedHandler(StyleComponent comp);
        public event OnStyleAddedHandler OnStyleAdded;

        public event PropertyChangedEventHandler PropertyChanged;

        //------------------------------------------

        public float DocumentScale { get; set; } = 1f;

        /// <summary>
        /// Kept out of XML, so after a load it starts as an empty dictionary.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Tuple<int,int>> TableIndexes = new Dictionary<string, Tuple<int,int>>();

        public eDocumentType DocumentType { get; set; }

        public List<string> FontPackNames { get; set; } = new List<string>();

        private string _RootDataTypeName;

        /// <summary>
        /// Serialized form of RootDataType. Setting it directly does not raise
        /// OnDocumentRootDataTypeChanged; only the RootDataType setter does.
        /// </summary>
        public string RootDataTypeName
        {
            get
            {
                return _RootDataTypeName;
            }

            set
            {
                _RootDataTypeName = value;
            }
        }

        [XmlIgnore]
        public Type RootDataType
        {
            // Returns null when the name is empty, when Type.GetType cannot resolve it, or when
            // resolving throws, because the exception is swallowed.
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(_RootDataTypeName))
                    {
                        return global::System.Type.GetType(_RootDataTypeName);
                    }
                    return null;
                }
                catch (Exception ex)
                { }
                return null;
            }

            set
            {
                try
                {
                    // For a type Foo.Bar in assembly Lib this gives "Foo.Bar, Lib", an
                    // assembly-qualified form that Type.GetType can resolve once Lib is loadable.
                    // A null value throws inside the try and is ignored, leaving the name
                    // unchanged and raising no event.
                    string temp = string.Format("{0}, {1}", value.FullName, value.Assembly.GetName().Name);
                    if(_RootDataTypeName != temp)
                    {
                        _RootDataTypeName = temp;
                        OnDocumentRootDataTypeChanged?.Invoke(value);
                    }
                    
                }
                catch(Exception ex)
                { }
            }
        }

        /// <summary>
        /// This and the next two properties are runtime state only; none of them is written to the
        /// saved file.
        /// </summary>
        [XmlIgnore]
        public string WatermarkText { get; set; }


        [XmlIgnore]
        public bool IsWireFrameMode { get; set; }

        [XmlIgnore]
        public bool IsDirty { get; set; }

        public List<Entity> Components { get; set; } = new List<Entity>();

        /// <summary>
        /// 複製這一份Document的所有頁面列表(Direct Acess to Modify, Not really Safe, but can bypass needless checkings)
        /// </summary>
        [XmlIgnore]
        public List<PageEntity> AllPages
        {
            // Builds a new list on each call, with Pages first and then AuxPages. Adding to or
            // removing from it does not change the document, but the page objects are the same
            // instances.
            get
            {
                List<PageEntity> pages = new List<PageEntity>();
                pages.AddRange(Pages);
                pages.AddRange(AuxPages);
                return pages;
            }
        }

        public List<PageEntity> Pages { get; set; } = new List<PageEntity>();

        public List<PageEntity> AuxPages { get; set; } = new List<PageEntity>();

        public List<ComponentTemplate> ComponentTemplates { get; set; } = new List<ComponentTemplate>();

        [XmlIgnore]
        public PageEntity ActivePage { get; set; }

        private List<StyleComponent> _Styles = new List<StyleComponent>();

        /// <summary>
        /// There is no setter; XmlSerializer fills a get-only list by adding items to the existing
        /// instance.
        /// </summary>
        public List<StyleComponent> Styles
        {
            get
            {
                return _Styles;
            }
        }

        public List<ImageResource> ImageResources { get; set; } = new List<ImageResource>();

        #region Document Infomation

        private string _DocumentGUID = string.Empty;

        //Unique GUID for this document
        public string DocumentGUID
        {
            get
            {
                // Created lazily on the first read of a blank value, so saving a new document
                // writes the generated GUID.
                if (string.IsNullOrWhiteSpace(_DocumentGUID))
                {
                    _DocumentGUID = Guid.NewGuid().ToString();
                }
                return _DocumentGUID;
            }

            set
            {
                _DocumentGUID = value;
            }
        }

        //Document title
        public string Title { get; set; }
        //Document type like Invoice, Document, DeliveryList....
        public string Type { get; set; }

        #endregion Document Infomation
        #region Data Converters
        public List<ColumnValueConverter> Converters { get; set; } = new List<ColumnValueConverter>();
        #endregion Data Converters
        #region Scripting

        public List<DocumentScript> Script { get; set; } = new List<DocumentScript>();

        #endregion

        /// <summary>
        /// Wires the self-subscription that turns RaiseUIUpdate into IsDirty = true.
        /// </summary>
        public DocumentOutline()
        {
            OnUIUpdatedReqeusted += DocumentOutline_OnUIUpdatedReqeusted;
        }

        /// <summary>
        /// Only appends to Pages; it neither hooks style events nor changes ActivePage.
        /// </summary>
        public PageEntity AddPage()
        {
            PageEntity pe = new PageEntity();
            Pages.Add(pe);
            return pe;
        }

        /// <summary>
        /// Appends without checking for an existing style with the same Class, unlike
        /// RootEntity_OnPutStyleIntoDocument, and leaves IsDirty untouched.
        /// </summary>
        public void AddStyle(StyleComponent sc)
        {
            Styles.Add(sc);
            OnStyleAdded?.Invoke(sc);
        }

        /// <summary>
        /// Compares with StyleComponent.Equals, so the result follows that type's equality and not
        /// a match on Class.
        /// </summary>
        public bool ContainsStyle(StyleComponent sc)
        {
            foreach(StyleComponent comp in Styles)
            {
                if(comp.Equals(sc))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With prefix "hdr_" and existing classes hdr_style_1 and hdr_style_2, this returns
        /// "hdr_style_3". The loop ends because Styles is finite.
        /// </summary>
        public string GetUniqueStyleName(string prefix = "")
        {
            string uniqueName = "{0}style_{1}";
            int index = 1;

            while (true)
            {
                string styleName = string.Format(uniqueName, prefix, index.ToString());
                if(Styles.Find(o=> o.Class == styleName) == null)
                {
                    return styleName;
                }
                index++;
            }            
        }

        public void GetAllusedStylesComponents(ref List<StyleComponent> styles, Entity current)
        {          
            // ClassName is split into its space-separated classes, and each is looked up on its
            // own. Each found style is added once, and children are searched too.
            if(!string.IsNullOrWhiteSpace(current.ClassName))
            {
                foreach (string className in GetClasses(current.ClassName))
                {
                    StyleComponent sc = _Styles.Find(o =>
                    {
                        return o.Class == className;
                    });

                    if (sc != null)
                    {
                        if (styles.Contains(sc) == false)
                        {
                            styles.Add(sc);
                        }

                    }
                }
            }
            // Recurses depth-first through the children, sharing one accumulator list, so a style
            // used in several places is still added only once.
            foreach (Entity entity in current.Children)
            {
                GetAllusedStylesComponents(ref styles, entity);
            }
        }

        /// <summary>
        /// Searches only Pages, not AuxPages, in page order, and returns the first match that
        /// PageEntity.FindByID reports.
        /// </summary>
        public Entity FindByID(string ID)
        {
            foreach (PageEntity current in this.Pages)
            {
                Entity foundEntry = current.FindByID(ID, current);
                if (foundEntry != null)
                {
                    return foundEntry;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike FindByID, this covers auxiliary pages too, since FindByType walks AllPages.
        /// </summary>
        public List<TableEntity> FindByName(string name)
        {
            List<TableEntity> foundEntries = new List<TableEntity>();
            List<TableEntity> list = this.FindByType<TableEntity>();
            foreach (TableEntity current in list)
            {
                if (current.PropertyName == name)
                {
                    foundEntries.Add(current);
                }
            }
            return foundEntries;
        }

        public List<T> FindByType<T>() where T : Entity
        {
            List<T> list = new List<T>();
            foreach (PageEntity current in this.AllPages)
            {
                this.FindByType<T>(current, ref list);
            }
            return list;
        }

        private void FindByType<T>(Entity current, ref List<T> entities) where T : Entity
        {
            // Exact type comparison, so entities of types derived from T are not collected.
            if (current.GetType() == typeof(T))
            {
                entities.Add((T)current);
            }
            foreach (Entity current2 in current.Children)
            {
                this.FindByType<T>(current2, ref entities);
            }
        }

        public void RaiseUIUpdate()
        {
            OnUIUpdatedReqeusted?.Invoke();
        }

        /// <summary>
        /// Only the main pages are hooked; entities on AuxPages get no style subscription here.
        /// </summary>
        public void RefreshStyleEvents()
        {
            foreach(Entity e in Pages)
            {
                HookStyleEvents(e);
            }
        }

        private void HookStyleEvents(Entity current)
        {
            // Removing before adding keeps a single subscription per entity, even when this runs
            // repeatedly.
            current.OnPutStyleIntoDocument -= RootEntity_OnPutStyleIntoDocument;
            current.OnPutStyleIntoDocument += RootEntity_OnPutStyleIntoDocument;
            foreach(Entity child in current.Children)
            {
                HookStyleEvents(child);
            }
        }

        private void DocumentOutline_OnUIUpdatedReqeusted()
        {
            IsDirty = true;
        }

        public void PostConstructor()
        {
            // Runs first, so a page created just below for an empty document is not hooked.
            RefreshStyleEvents();

            if (Pages.Count > 0)
            {
                ActivePage = Pages[0];
            }

            // Reached when Pages was empty or its first entry was null, so ActivePage is non-null
            // afterwards.
            if (ActivePage == null)
            {
                this.ActivePage = new PageEntity();
                this.Pages.Add(this.ActivePage);
            }

            foreach (PageEntity page in AuxPages)
            {
                page.IsAux = true;
            }

            foreach (PageEntity page in this.AllPages)
            {
                // Every entity is gathered before the page root gets a null parent, and each exact
                // TableEntity then gets its own PostConstructor.
                List<Entity> all = new List<Entity>();
                page.GetAllEnitites(ref all);
                page.SetParent(null);

                foreach(Entity entity in all)
                {
                    if(entity.GetType() == typeof(TableEntity))
                    {
                        ((TableEntity)entity).PostConstructor();
                    }
                }
            }

            // Template setup runs last, after all pages have been prepared.
            foreach (ComponentTemplate template in this.ComponentTemplates)
            {
                template.PostContructor();
            }

        }

        /// <summary>
        /// Sets IsDirty directly and then raises the UI update, whose self-handler sets it again.
        /// </summary>
        private void RootEntity_OnMakeDocumentDirty()
        {
            this.IsDirty = true;
            OnUIUpdatedReqeusted?.Invoke();
        }

        private void RootEntity_OnPutStyleIntoDocument(StyleComponent style)
        {
            // The first style with a given Class wins; an incoming style with a duplicate class is
            // dropped, and nothing is marked dirty or raised.
            if(_Styles.Find(o=>
            {
                return o.Class == style.Class;
            }) == null)
            {
                _Styles.Add(style);
                IsDirty = true;
                OnStyleAdded?.Invoke(style);
            }
        }

        /// <summary>
        /// For "title bold" with both classes defined, the two styles are merged. For "missing", or
        /// for a null string, which GetClasses turns into an empty array,
        /// StyleComponent.DEFAULT_STYLE is returned.
        /// </summary>
        public StyleComponent RootEntity_OnRequestStyleFromdocument(string Class)
        {
            string[] classes = GetClasses(Class);

            List<StyleComponent> qualifiedStyles = new List<StyleComponent>();
            foreach (string className in classes)
            {
                StyleComponent sc = _Styles.Find(o =>
                {
                    return o.Class == className;
                });
                if(sc!=null)
                {
                    qualifiedStyles.Add(sc);
                }
            }

            if (qualifiedStyles.Count == 0)
            {
                return StyleComponent.DEFAULT_STYLE;
            }
            else
            {
                return MergeStyles(qualifiedStyles);
            }
            

        }

        private StyleComponent MergeStyles(List<StyleComponent> styles)
        {            
            // A single match is returned as the shared instance unless wireframe mode is on. In
            // that case a clone gets a transparent background, black text unless the text is
            // transparent, and black on each enabled border among the first four.
            if(styles.Count==1)
            {
                if(IsWireFrameMode)
                {
                    StyleComponent ret = styles[0].Clone() as StyleComponent;
                    ret.BackColour = Color.Transparent;

                    if(ret.ForeColor != Color.Transparent)
                    {
                        ret.ForeColor = Color.Black;
                    }

                    for(int i=0;i<4;i++)
                    {
                        if(ret.Border[i].Enabled)
                        {
                            ret.Border[i].Colour = Color.Black;
                        }
                        
                    }

                    return ret;
                }
                else
                {
                    return styles[0];
                }
                

            }
            else
            {
                // The merged result clones the first style. Each later style overrides only
                // BackColourHex, ForeColourHex and FontName, and only when its value is non-blank,
                // so the last non-blank value wins. For title {Fore "#F00", Font "Arial"} then
                // bold {Fore "#000", Font blank}, the result has Fore "#000" and Font "Arial". All
                // other properties come from title, and wireframe recolouring is not applied on
                // this path.
                StyleComponent ret = (StyleComponent)styles[0].Clone();

                for (int i=1; i< styles.Count; i ++)
                {
                    StyleComponent sc = styles[i];

                    if(string.IsNullOrWhiteSpace(sc.BackColourHex)==false)
                    {
                        if(ret.BackColourHex != sc.BackColourHex)
                        {
                            ret.BackColourHex = sc.BackColourHex;
                        }
                        
                    }

                    if (string.IsNullOrWhiteSpace(sc.ForeColourHex) == false)
                    {
                        if (ret.ForeColourHex != sc.ForeColourHex)
                        {
                            ret.ForeColourHex = sc.ForeColourHex;
                        }

                    }

                    if (string.IsNullOrWhiteSpace(sc.FontName) == false)
                    {
                        if (ret.FontName != sc.FontName)
                        {
                            ret.FontName = sc.FontName;
                        }

                    }
                }

                return ret;
            }
        }

        private string[] GetClasses(string classNames)
        {
            if (classNames == null)
            {
                return new string[0];
            }
            // Splits on spaces only, then trims each piece. " a  b\t" becomes ["a", "b"], but a
            // piece made only of tabs trims to an empty string that is still kept.
            string[] classes = classNames.Split(new char[]
            {
                ' '
            }, StringSplitOptions.RemoveEmptyEntries);
            List<string> trimedClasses = new List<string>();
            string[] array = classes;
            for (int i = 0; i < array.Length; i++)
            {
                string str = array[i];
                trimedClasses.Add(str.Trim());
            }
            return trimedClasses.ToArray();
        }

        /// <summary>
        /// Releases nothing and detaches no event handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
