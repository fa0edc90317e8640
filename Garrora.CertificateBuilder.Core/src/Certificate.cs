/*
 * Holds one certificate design and moves it to and from storage. The design is made of windows of
 * bound controls, plus type definitions, mappings to database fields, calculations and
 * configuration. Each loader (XML, JSON file, JSON text, template GUID) deserializes the design
 * and then calls Deflate before returning it. The property schema is not stored directly: it is
 * rebuilt from the bindings found by walking the certificate windows' control trees. The
 * PopulateMap overloads, then ApplyUserDefaults, turn that schema into a value map. Save(map, …)
 * copies mapped values onto a data record through reflection and then stores the JSON.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Calculation;
using Garrora.CertificateBuilder.Core.CertificateVerification;
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Text;
using System.ComponentModel;
using Garrora.CertificateBuilder.Core.Designer;
using Garrora.CertificateBuilder.Core.Renderers;

namespace Garrora.CertificateBuilder.Core
{
    public class Certificate
    {
        /// <summary>
        /// Subscribers receive the message text and how long to show it, in milliseconds;
        /// RaiseCertificateNotification is the only caller in this class.
        /// </summary>
        public delegate void OnRaiseCertificateNotificationHandler(string notification,int disaplyTimeMS);
        public event OnRaiseCertificateNotificationHandler OnRaiseCertificateNotification;
        public delegate void OnSetCertificateNotificationStateHandler(bool visible);
        public event OnSetCertificateNotificationStateHandler OnSetCertificateNotificationState;
        /// <summary>
        /// Forwards to subscribers; the null check makes the call a no-op when nobody has
        /// subscribed, instead of throwing NullReferenceException.
        /// </summary>
        public void RaiseCertificateNotification(string notification, int displaytimeMS)
        {
         
                if (OnRaiseCertificateNotification != null)
                    OnRaiseCertificateNotification(notification,displaytimeMS);
            
        }

        /// <summary>
        /// Same pattern as RaiseCertificateNotification, for showing or hiding the notification.
        /// </summary>
        public void RaiseCertificatEnotificationState(bool visible)
        {
            if (OnSetCertificateNotificationState != null)
                OnSetCertificateNotificationState(visible);
        }

        /// <summary>
        /// Null means "not chosen yet"; the ActiveWindow getter then falls back to the first
        /// certificate window.
        /// </summary>
        private Garrora.CertificateBuilder.Core.Controls.GarroraWindow _ActiveWindow=null;

        /// <summary>
        /// Created up front so the CertificateType setter has an object to copy into; the
        /// Configuration setter can still replace it with null, and that setter checks for this.
        /// </summary>
        private CertificateConfig _Configuration = new CertificateConfig();
        public enum eCertificateType { Full, Part };

        /// <summary>
        /// This property is excluded from JSON only. Like the other JsonIgnore-only properties
        /// here, it has no XmlIgnore, so XmlSerializer still writes and reads it in Load and Save.
        /// </summary>
        [JsonIgnore]
        public eCertificateType CertificateDesignerType { get;
            set; } = eCertificateType.Full;

        [JsonIgnore]
        public RenderOptions.eDeviceMode LastDesviceMode { get;
            set; }

        [JsonIgnore]
        [Editor(typeof(FolderPropertyGridFileEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string WorkingDirectory { get; set; }

        [JsonProperty(PropertyName="Configuration")]
        public CertificateConfig Configuration
        {
            get
            {
                return _Configuration;
            }
            set
            {
                _Configuration = value;
            }
        }


        public string CategoryID { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public Garrora.CertificateBuilder.Core.Controls.GarroraWindow ActiveWindow
        {
            // Picks the first certificate window lazily. Once a window is stored it is kept, even
            // if it is later removed from CertificateWindow.
            get
            {
                if (_ActiveWindow == null && CertificateWindow.Count > 0)
                    _ActiveWindow = CertificateWindow[0];

                return _ActiveWindow;
            }
            set
            {
                _ActiveWindow = value;
            }
        }

        [JsonIgnore]
        [XmlIgnore]

        public int ControlCount
        {
            // Counts through ActiveWindow, so an empty certificate with no windows reports 0
            // rather than throwing.
            get
            {
                if (ActiveWindow != null)
                {
                    return ActiveWindow.GetChildCount;
                }
                else
                {
                    return 0;
                }
            }
        }


        [JsonIgnore]
        public bool EnableGroupCopyFunctions { get; set; } =false;

        [JsonProperty(PropertyName="CertificateName")]
        public string CertificateName { get; set; }

        [JsonProperty(PropertyName="Type")]
        public int Type { get; set; }

        private string _certificateType = string.Empty;

        [JsonProperty(PropertyName="CertificateType")]
        public string CertificateType
        {
            get
            {
                return _certificateType;
            }
            // Keeps Configuration.Type in step with this value. If Configuration is assigned after
            // this setter runs, which happens when it follows in the deserialized input, the
            // copied value is replaced by whatever the new object carries.
            set
            {
                _certificateType = value;
                if (Configuration != null)
                    Configuration.Type = value;
            }
        }

        /// <summary>
        /// Recomputed on every read from the certificate windows' bindings, leaving out list- or
        /// type-bound ones. The empty setter discards anything assigned, including during
        /// deserialization, so the stored schema always comes from the controls.
        /// </summary>
        public List<CertificateProperty> Properties
        {
            get
            {
                return GetAllSchemaProperties(false);
            }
            set
            {
            }
        }

        /// <summary>
        /// TraverseSchema looks entries up by TypeName when a property's DataType is "LIST".
        /// </summary>
        [JsonProperty(PropertyName="CertificateTypes")]
        public List<Core.CertificateCore.CertificateType> Types { get; set; } = new List<Core.CertificateCore.CertificateType>();

        public List<Core.Controls.TypeAdderDefinition> TypeAdderDefinitions { get; set; } = new List<Core.Controls.TypeAdderDefinition>();
        public List<PropertyActionMenuItem> PropertyActions { get; set; } = new List<PropertyActionMenuItem>();
       
        public List<CertificateImageResource> ImageResources { get; set; } = new List<Core.CertificateCore.CertificateImageResource>();
        public List<CertificateUserSetting> UserSettings { get; set; } = new List<Core.CertificateCore.CertificateUserSetting>();

        /// <summary>
        /// Not serialized in either format; it is filled at run time by the PopulateMap overloads
        /// and read by ApplyUserDefaults.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public PropertyMap Map { get; set; } = new PropertyMap();
            
        [JsonProperty(PropertyName="PropertyValues")]
        public List<CertifcatePropertyValueContainer> PropertyValues { get; set; } = new List<CertifcatePropertyValueContainer>();

        [JsonProperty(PropertyName="CertificateWindow")]
        public List<GarroraWindow> CertificateWindow { get; set; } = new List<GarroraWindow>();

        [JsonProperty(PropertyName="AuxiliaryWindows")]
        public List<GarroraWindow> AuxiliaryWindows { get; set; } = new List<GarroraWindow>();

        /// <summary>
        /// Used by Save(map, …): each entry names a map property (CertProperty) and the record
        /// property (DBProperty) that receives its value.
        /// </summary>
        [JsonProperty(PropertyName="CertToDBMap")]
        public List<DbPropertyToCertPropertyMapper> CertificateToDatabaseProperties { get; set; } = new List<Core.CertificateCore.DbPropertyToCertPropertyMapper>();

        [JsonProperty(PropertyName="OwnerCompanyDataMap")]
        public List<DbPropertyToCertPropertyMapper> OwnerCompanyDataMap { get; set; } = new List<Core.CertificateCore.DbPropertyToCertPropertyMapper>();

        public Garrora.CertificateBuilder.Core.CertificateVerification.Verification CertificateVerification { get; set; } = new Core.CertificateVerification.Verification();

        public List<Garrora.CertificateBuilder.Core.Calculation.CalculationItem> Calculations { get; set; } = new List<Core.Calculation.CalculationItem>();

        /// <summary>
        /// Added to the front of the list that GetAllSchemaProperties returns, ahead of every
        /// property found on a control binding.
        /// </summary>
        public List<CertificateProperty> HiddenProperties { get; set; } = new List<CertificateProperty>();
        
        /// <summary>
        /// The parameterless form is what XmlSerializer and Json.NET use; it leaves
        /// CertificateWindow empty and ActiveWindow null.
        /// </summary>
        public Certificate() : this(null)
        {
        }

    
        public Certificate(Garrora.CertificateBuilder.Core.Controls.GarroraWindow window):this(window,"")
        {
           
        }

        public Certificate(Garrora.CertificateBuilder.Core.Controls.GarroraWindow window, string name)
        {
            // A null window is not added, so the list never holds a null entry from this
            // constructor.
            if (window != null)
                CertificateWindow.Add(window);

            ActiveWindow = window;
            CertificateName = name;
        }

        /// <summary>
        /// Clears the parent of every top-level window in both window lists. Every loader calls it
        /// right after deserializing, before the certificate is returned.
        /// </summary>
        internal void Deflate()
        {
            if (CertificateWindow != null)
            {
                foreach (Controls.GarroraWindow window in CertificateWindow)
                {
                    window.SetParent(null);
                }
            }


            if (AuxiliaryWindows != null)
            {
                foreach (Controls.GarroraWindow window in AuxiliaryWindows)
                {
                    window.SetParent(null);
                }
            }
        }


        /// <summary>
        /// Puts hidden properties first, then the bindings of each certificate window in
        /// depth-first order; auxiliary windows are not searched. Names are not de-duplicated, so
        /// two controls bound to the same name give two entries.
        /// </summary>
        public List<CertificateProperty>GetAllSchemaProperties(bool includeListBound=false)
        {
            List<CertificateProperty> properties=new List<CertificateProperty>();
            if (this.HiddenProperties != null && this.HiddenProperties.Count > 0)
                properties.AddRange(this.HiddenProperties);

            foreach(GarroraWindow window in this.CertificateWindow)
            {
                GetProperty(window, properties,includeListBound);
            }

            return properties;
        }

        /// <summary>
        /// Adds current.Binding itself when its PropertyName is not blank. With includeListbound
        /// false, bindings flagged IsListOrTypeBound are skipped, but their children are still
        /// searched.
        /// </summary>
        internal static void GetProperty(Controls.BaseControl current, List<CertificateProperty> properties,bool includeListbound=false)
        {
            if (current != null)
            {
                if (current.Binding != null)
                {
                    if (!string.IsNullOrWhiteSpace(current.Binding.PropertyName))
                    {
                        bool AddProperty = true;
                        if(!includeListbound)
                        {
                            if(current.Binding.IsListOrTypeBound)
                            {
                                AddProperty = false;
                            }
                        }
                        if (AddProperty)
                            properties.Add(current.Binding);
                    }
                    // Children are visited only inside the Binding null check, so a control with a
                    // null Binding ends the walk for its whole subtree.
                    foreach (Controls.BaseControl child in current.Controls)
                    {
                        GetProperty(child, properties,includeListbound);
                    }
                }
            }
        }
        


        /// <summary>
        /// FileMode.Open throws if the file is missing; unlike Save, this method does not catch
        /// exceptions, so they reach the caller.
        /// </summary>
        public static Certificate Load(string filename)
        {
            XmlSerializer sXML = new XmlSerializer(typeof(Certificate));

            using (FileStream rd = new System.IO.FileStream(filename, System.IO.FileMode.Open))
            {
                Certificate c = sXML.Deserialize(rd) as Certificate;
                c.Deflate();
                return c;
            }
        }

        public void Save(string filename)
        {
            try
            {
                XmlSerializer sXML = new XmlSerializer(typeof(Certificate));
                // Truncate overwrites an existing file in place, and CreateNew makes a new one;
                // CreateNew throws if the file appears between the Exists check and the open.
                var filemode = System.IO.File.Exists(filename) ? System.IO.FileMode.Truncate : System.IO.FileMode.CreateNew;
                using (FileStream wr = new System.IO.FileStream(filename, filemode))
                {
                    sXML.Serialize(wr, this);
                }
            }
            catch (Exception ex)
            {
                // Failures are reported in a message box and not rethrown, so callers cannot tell
                // whether the save succeeded.
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        public string SaveJson(string filename,bool writeToFile=true)
        {
            try
            {
                // ReferenceLoopHandling.Ignore leaves out properties that point back to an object
                // already being written, such as links between controls, instead of throwing.
                // NullValueHandling.Ignore leaves out null members entirely.
                var text = JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings()
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    ObjectCreationHandling = ObjectCreationHandling.Replace,
                    NullValueHandling=NullValueHandling.Ignore
                });

                // When writeToFile is false, filename is not used and only the text is returned.
                if(writeToFile)
                    File.WriteAllText(filename, text);
                
                return text;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }

            // Reached only after an exception; callers get an empty string, not null.
            return "";
        }

        public string GetJsonForDisplay()
        {
            try
            {
                // Uses the same settings as SaveJson, but indented and with no file write.
                var text = JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings()
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    ObjectCreationHandling = ObjectCreationHandling.Replace,
                    NullValueHandling = NullValueHandling.Ignore
                });
                return text;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }

            return "";
        }

        public static Certificate LoadJSON(string filename)
        {
            // Uses default serializer settings, so a malformed member aborts the load with an
            // exception. LoadFromJSON skips such errors instead.
            string text = File.ReadAllText(filename);
            Certificate c = JsonConvert.DeserializeObject<Certificate>(text);
            c.Deflate();

            return c;

        }

        public static void SerialiserError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
        {
            // Marking every error as handled lets deserialization continue past bad members. Those
            // members keep their default values, and only the path and member are written to the
            // console.
            args.ErrorContext.Handled = true;
            Console.WriteLine(args.ErrorContext.Path + " " + args.ErrorContext.Member?.ToString());
        }

        /// <summary>
        /// This tolerant loader reads text rather than a file. It returns null when the input
        /// deserializes to null, and it only calls Deflate on a real object.
        /// </summary>
        public static Certificate LoadFromJSON(string json)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore;
            settings.Error = SerialiserError;
            JsonSerializer s = JsonSerializer.Create(settings);
            using (StringReader stringReader = new StringReader(json))
            {
                using (JsonReader sr = new JsonTextReader(stringReader))
                {
                    Certificate c =s.Deserialize<Certificate>(sr);
                    if(c!=null)
                        c.Deflate();

                    return c;
                }
            }
        }

        /// <summary>
        /// Returns the first match in depth-first order over the certificate windows. Matching
        /// needs an exact PropertyName and a binding that is not list- or type-bound. The result is
        /// typed as BaseControl, so callers cast it to T themselves.
        /// </summary>
        public Garrora.CertificateBuilder.Core.Controls.BaseControl FindControl<T>(string propertyname) where T: Garrora.CertificateBuilder.Core.Controls.BaseControl
        {
            return this.FindAll<T>().Find(o => { return o.Binding.PropertyName == propertyname && o.Binding.IsListOrTypeBound==false; });
        }

        public Garrora.CertificateBuilder.Core.Controls.BaseControl FindControl(string propertyname) 
        {
            return this.FindAll<Garrora.CertificateBuilder.Core.Controls.BaseControl>().Find(o => { return o.Binding.PropertyName == propertyname && o.Binding.IsListOrTypeBound == false; });
        }
        /// <summary>
        /// Searches the certificate windows only, not AuxiliaryWindows. The windows themselves are
        /// included when they are of type T, and the result is in pre-order.
        /// </summary>
        public List<T> FindAll<T>() where T: Garrora.CertificateBuilder.Core.Controls.BaseControl
        {
            List<T> instances = new List<T>();

            foreach (Controls.GarroraWindow window in CertificateWindow)
            {
                FindAll(instances, window);
            }

            return instances;
        }

        private void FindAll<T>(List<T> popluateList, Controls.BaseControl currentControl) where T:Garrora.CertificateBuilder.Core.Controls.BaseControl
        {

            // "is T" matches T and any subclass of T, so FindAll<BaseControl> returns every
            // control in the tree.
            if (currentControl.GetType() == typeof(T) || currentControl is T)
            {
                popluateList.Add(currentControl as T);
            }

            foreach (Controls.BaseControl c in currentControl.Controls)
            {
                FindAll<T>(popluateList, c);
            }
        }

        #region Property Map
        /// <summary>
        /// Rebuilds c.Map from pm. It clears the map, adds pm's non-null properties, and then adds
        /// an empty-valued property for each schema name not already present. Example: pm holds A,
        /// and the schema binds A and B; the map ends with pm's A plus a new B with value "".
        /// </summary>
        public static void PopulateMap(Certificate c,CertificateCore.PropertyMap pm)
        {
            if (c == null)
                return;

            if (c.Map.PropertiesValues.Count > 0)
                c.Map.PropertiesValues.Clear();

            foreach (CertificateCore.GarroraProperty p in pm.PropertiesValues)
            {
                if (p != null)
                {
                    c.Map.PropertiesValues.Add(p);
                }
            }


            // The schema here leaves out list-bound bindings, so list rows are not created at the
            // top level of the map.
            var list=new List<CertificateProperty>(c.GetAllSchemaProperties(false));

            foreach (Core.CertificateProperty cmp in list)
            {
                var found = c.Map.FindProperty(cmp.PropertyName);
                if (found == null)
                {
                    c.Map.PropertiesValues.Add(CertificateCore.GarroraProperty.Create(cmp.PropertyName, cmp.DataType,""));
                }
            }
            // The version comes from pm even though some entries were added from the current
            // schema.
            c.Map.SchemaVersion = pm.SchemaVersion;
        }



        /// <summary>
        /// Appends to c.Map without clearing it, so calling this twice gives duplicate entries; the
        /// other overload clears first. The third argument to Create is the DBObjectType only for
        /// "OBJECT" properties, and "" for all others.
        /// </summary>
        public static void PopulateMap(Certificate c)
        {
        
            
            foreach(CertificateProperty Property in c.Properties)
            {
                CertificatePropertyDefault Default = null;
                if(c.Configuration!=null)
                    Default = c.Configuration.DefaultPropertyValues.Find(i => { return i.PropertyName == Property.PropertyName; });
                
                if (Default != null)
                {
                    var newProp=CertificateCore.GarroraProperty.Create(Property.PropertyName, Property.DataType, Property.DataType == "OBJECT" ? Property.DBObjectType : "");
                    // Only Simple defaults set a value. A default of any other kind yields a
                    // property with no value set, the same as having no default.
                    if (Default.DefaulType == CertificatePropertyDefault.eType.Simple)
                    {
                        newProp.setValue(Default.Value, false);
                    }

                    c.Map.PropertiesValues.Add(newProp);
                }
                else
                {
                    c.Map.PropertiesValues.Add(CertificateCore.GarroraProperty.Create(Property.PropertyName, Property.DataType, Property.DataType == "OBJECT" ? Property.DBObjectType : ""));
                }
            }
        }

        #endregion
        #region Defaults

        /// <summary>
        /// Needs c.Map to be populated first, because settings are applied only to properties that
        /// FindProperty already finds there. A setting that names an unknown property, or whose
        /// value is null, is skipped.
        /// </summary>
        public static void ApplyUserDefaults(TAuxiliaryData auxData,Certificate c)
        {
            if (auxData != null && auxData.Data != null)
            {
                var data = JsonConvert.DeserializeObject<ClientUserSettings>(auxData.Data);
                foreach (var defaultValue in data.Settings)
                {
                    var value = defaultValue.DefaultValue;
                    // Example: a setting with ValueType "DATETIME" and DefaultValue "TODAY" gets
                    // today's date as a short date string in the current culture. Any other value
                    // is passed through unchanged.
                    if(defaultValue.ValueType=="DATETIME" && defaultValue.DefaultValue == "TODAY")
                        value = DateTime.Now.ToShortDateString();

                    var forThisCert = c.Map.FindProperty(defaultValue.Property);
                    if (forThisCert != null && value!=null)
                    {
                        forThisCert.setValue(value, false);
                    }
                }
            }
        }
        #endregion

        #region Schema Navigation

        // nodeAction passes both the first level Windows of the schema 
        //  and then any properties if the schema property type is "LIST"
        // propertyMap is the certificate item
        // currentProperty is the schema property - windows at top level, or collection
        // ref int level - level
        // ref StringBuilder text - generated text
        // CertificateProperty parentProperty - only applies to a list schema - the top level certificate property
        //  for instance for MEMBERS collection we want MEMBERS
        public void TraverseSchema(Action<CertificateProperty, CertificateProperty,Certificate> nodeAction, PropertyMap propertyMap, CertificateProperty currentProperty, ref int level, ref StringBuilder text, CertificateProperty parentProperty = null)
        {
            // The callback runs before this node's text is appended, so it sees nodes in the same
            // pre-order as the generated text.
            if (nodeAction != null)
            {
                nodeAction(currentProperty,parentProperty,this);
            }


            // Builds one tab per level. Example: at level 2 a property NAME of type STRING appends
            // a newline, two tabs and "NAME,STRING".
            string prefix = "";
            for (int i = 0; i < level; i++)
                prefix += "\t";

            text.Append(Environment.NewLine + prefix + currentProperty.PropertyName + "," + currentProperty.DataType);

            // For a LIST, the level is raised and each property of the type named by ListType is
            // visited, with currentProperty as the parent. If no type has that name, the list has
            // no children in the output.
            if (currentProperty.DataType == "LIST")
            {
                level += 1;

                var referencedType = this.Types.Find(o => { return o.TypeName == currentProperty.ListType; });
                if (referencedType != null)
                {
                    foreach (var property in referencedType.TypeProperties)
                    {
                        TraverseSchema(nodeAction, propertyMap, property, ref level, ref text, currentProperty);
                    }
                }
            }

        }
        #endregion

        #region Map 
        /// <summary>
        /// Builds one empty row for a list type: a fresh property for each type property, carrying
        /// its name, data type and DBObjectType, with no values set.
        /// </summary>
        public static CertificateCore.GarroraListRow PopulateMapFromType(Core.CertificateCore.CertificateType c)
        {
            CertificateCore.GarroraListRow r = new CertificateCore.GarroraListRow();
            foreach (CertificateProperty cmp in c.TypeProperties)
            {
                r.RowProperties.Add(CertificateCore.GarroraProperty.Create(cmp.PropertyName,cmp.DataType, cmp.DBObjectType));
            }
            return r;
        }


        #endregion

        #region Save

        public void Save(CertificateCore.PropertyMap map,TCertificateData CertificateData,string jsonData,string schemaGuid)
        {
            // An archived record is left untouched: this return comes before the try block, so
            // neither the mapping nor the JSON write in finally runs.
            if (CertificateData.Archived)
                return;

            try
            {
               
                   // When Lock returns false the field mapping is skipped, but the finally block
                   // below still stores the JSON and calls Update.
                   if (CertificateData.Lock())
                    {
                        foreach (DbPropertyToCertPropertyMapper m in this.CertificateToDatabaseProperties)
                        {
                            var forThisCert = map.FindProperty(m.CertProperty);
                          
                            if (forThisCert != null)
                            {
                                if (forThisCert is Core.CertificateCore.GarroraDBProperty)
                                {
                                    // A database-backed property writes its GarroraID, not its
                                    // Value. An exception here, for example a DBProperty name with
                                    // no matching record property, goes to the outer catch, which
                                    // skips the rest of the mappings.
                                    CertificateData.GetType().GetProperty(m.DBProperty).SetValue(CertificateData, (forThisCert as Core.CertificateCore.GarroraDBProperty).GarroraID);
                                }
                                else
                                {
                                    var propinfo = CertificateData.GetType().GetProperty(m.DBProperty);

                                    if (propinfo != null)
                                    {
                                        try
                                        {
                                            // The value is assigned as is when its runtime type
                                            // equals the record property's type.
                                            if (forThisCert.Value.GetType() == propinfo.PropertyType)
                                            {
                                                propinfo.SetValue(CertificateData, forThisCert.Value);
                                            }
                                            else if (propinfo.PropertyType == typeof(DateTime?) || propinfo.PropertyType == typeof(DateTime))
                                            {
                                                DateTime dt=DateTime.MinValue;
                                                if (DateTime.TryParse(forThisCert.Value?.ToString(), out dt))
                                                {
                                                    propinfo.SetValue(CertificateData, dt);
                                                }
                                            }else
                                            {
                                                // Other targets are converted: for example the
                                                // string "42" going to an int property becomes 42. A
                                                // null Value or a failed conversion throws, and the
                                                // inner catch only logs it, so that one mapping is
                                                // skipped.
                                                object o=Convert.ChangeType(forThisCert.Value, propinfo.PropertyType);
                                                propinfo.SetValue(CertificateData, o);
                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                            Console.WriteLine(ex.ToString());
                                        }
                                    }

                                }
                            }
                        }

                    }
             
            }catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {

                // Runs after every non-archived save, even when locking failed or mapping threw,
                // so the record always receives jsonData. SchemaGUID is replaced only when a
                // non-blank one is given.
                CertificateData.CertificateJson = jsonData;
                if (!string.IsNullOrWhiteSpace(schemaGuid))
                    CertificateData.SchemaGUID = schemaGuid;

                CertificateData.Update();

            }
        }
        #endregion
        /// <summary>
        /// Visits the certificate windows first and then the auxiliary windows, calling
        /// nodeFunction on every control in each tree.
        /// </summary>
        public void Traverse(Action<BaseControl> nodeFunction)
        {
            foreach(var window in this.CertificateWindow)
            {
                TraverseScene(nodeFunction, window);
            }

            foreach (var window in this.AuxiliaryWindows)
            {
                TraverseScene(nodeFunction, window);
            }
        }

        /// <summary>
        /// Pre-order: each control is passed to nodeFunction before its children.
        /// </summary>
        public void TraverseScene(Action<BaseControl> nodeFunction, BaseControl current)
        {
            nodeFunction(current);
            foreach(var child in current.Controls)
            {
                TraverseScene(nodeFunction, child);
            }

          
        }

        /// <summary>
        /// Returns null when no template exists or when any step throws; the exception is
        /// discarded.
        /// </summary>
        public static Certificate LoadFromGuid(string guid)
        {
            Certificate loaded = null;

            try
            {

                TVerifiedTemplate vt = TVerifiedTemplate.GetTemplate(guid, true);

                if (vt != null)
                {

                    loaded = Certificate.LoadFromJSON(vt.SchemaDataString);
                }
            }catch(Exception ex)
            {

            }
            return loaded;
        }

        /// <summary>
        /// Reads one top-level member of the JSON without deserializing the whole certificate.
        /// Example: section "CertificateTypes" with T set to List&lt;CertificateType&gt; yields
        /// just the type definitions. A blank string or a missing section gives default(T), and
        /// text that is not a JSON object throws.
        /// </summary>
        public static T GetSchemaSection<T>(string json,string section)
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                using (JsonReader reader = new JsonTextReader(new StringReader(json)))
                {
                    var obj = JObject.Load(reader);
                    var pv = obj[section];
                    if (pv != null)
                    {
                        return (T)pv.ToObject(typeof(T));
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Copies the record first, deleted or not. It then rebuilds the copied values against the
        /// current template, upgrading the map and making new signature instances. If the template,
        /// schema or map is missing, the copy is returned as saved.
        /// </summary>
        public static TCertificateData CreateCertificateCopy(int certIDToCopy, bool isTemplate=false,string templateName="", string templateCategory="")
        {
            // The copy is saved to storage here, before any rebuilding; it has no try block, so
            // failures from this point on reach the caller.
            var copy = TCertificateData.CreateCopyOfCertificateAndSave(new TCertificateData(certIDToCopy, TCertificateData.eReadOptions.AnyButDraft),isTemplate, templateName, templateCategory, true);
            var template = TVerifiedTemplate.GetTemplate(copy.SchemaGUID, true);
            if (template != null)
            {
                var pm = Certificate.LoadFromJSON(template.SchemaDataString);
                if (pm != null)
                {
                    var map = CertificateCore.PropertyMap.DeserializePropertyMap(copy.CertificateJson);
                    if (map != null)
                    {
                        // CopyMap uses the template's certificate pm to carry the old values into
                        // a map built for the current template.
                        var newMap = map.CopyMap(pm);
                        if (newMap != null)
                        {
                            newMap.UpgradeProperyMap(pm, copy,Processors.CertificateProcess.SignatureInstances.CreateNewSignatureInstancesFromDbProperty);
                            // Writes the rebuilt map over the JSON of the copy that was already
                            // saved.
                            copy.CertificateJson = CertificateCore.PropertyMap.SerializeMap(newMap);
                            copy.Update();


                        }
                    }
                }
            }
            
            return copy;
        }

    }
}
