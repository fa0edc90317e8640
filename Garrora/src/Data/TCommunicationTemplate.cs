/*
 * Holds one communication template row (message bodies, subject, title, sender, module and
 * communication type, Office 365 event type, PCN type and context, and pipe-separated document and
 * print template IDs) and moves it between the database and the app. Static GetList overloads
 * build filtered SQL, and the private GetList(string) turns each reader row into a template
 * through LoadData. LoadDataSpecific fills the fields directly and then rebuilds the print
 * template wrappers. Setting ModuleType also rebuilds those wrappers, and UpdateSpecific writes
 * them back as PrintTemplateIDs before it saves the columns and any cached documents.
 * ProcessEmailBodyForSending and ProcessEmailSubjectForSending pass the stored text and a given
 * object to TagReplacer for sending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Common;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using Garrora;
using Garrora.Utilities;

namespace Garrora.Data
{
    /// <summary>
    /// Deleting archives the row instead of removing it, and the constructor turns off history and
    /// locking for every instance.
    /// </summary>
    public class TCommunicationTemplate : TBase
    {
        #region constants

        /// <summary>
        /// Both values are read once, at type initialisation, from the metadata registered for this
        /// type; DatabaseTableName feeds every GetList query and the missing-column error report.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCommunicationTemplate)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TCommunicationTemplate)].FriendlyName;

        #endregion

        #region enums
        /// <summary>
        /// The numeric values are what reach the database: GetList compares [ModuleType] with the
        /// cast int, for example Job is 6, AllModules is 5 and None is 17, so inserting or
        /// reordering members changes the meaning of stored rows. The Description attributes are
        /// display text only; ModuleTypeFriendly does not read them.
        /// </summary>
        public enum eEmailType
        {
            [DescriptionAttribute("Sales Enquiry")]
            Sales = 0,
            [DescriptionAttribute("Tech Incident")]
            Tech,
            [DescriptionAttribute("Company")]
            Account,
            [DescriptionAttribute("General Incident")]
            General,
            Invoice,
            AllModules,
            Job,
            Quote,
            [DescriptionAttribute("Purchase Order")]
            PurchaseOrder,
            [DescriptionAttribute("Service Incident")]
            ServiceIncident,
            [DescriptionAttribute("Sales Order")]
            SalesOrder,
            Credit,
            [DescriptionAttribute("Purchase Invoice")]
            PurchaseInvoice,
            [DescriptionAttribute("Purchase Credit")]
            PurchaseCredit,
            Call,
            Contact,
            [DescriptionAttribute("Engineer Planning")]
            EngineerPlanning,
            None,
        }

        /// <summary>
        /// Saved as an int in the CommunicationType column and filtered by the same int, so member
        /// order is part of the stored format (Email is 0, MSTeams is 5, None is 6).
        /// </summary>
        public enum eCommType
        {
            Email = 0,
            TextMessage,
            Office365ExportEvent,
            JobDetailsToInvoice,
            Internal,
            MSTeams,
            None
        }
        /// <summary>
        /// Saved and parsed back by member name rather than by number, so renaming a member stops
        /// existing rows from reading back, while reordering does not.
        /// </summary>
        public enum eOffice365EventType
        {
            NA = 0,
            Diary,
            Holiday,
            Absent,
            Furlough,
            Job,
            EngineerPlanning,
        }

        private enum eContactDisplayType
        {
            Firstname,
            SalutationSurName,
            Unknown
        }
        #endregion

        #region Variables
        /// <summary>
        /// Email is the default, and that matters because LoadPrintTemplateWrappers only builds
        /// wrappers while the type is Email.
        /// </summary>
        private eCommType _CommType = eCommType.Email;
        private eEmailType _ModuleType;
        private eOffice365EventType _Office365EventType = eOffice365EventType.NA;
        private string _MessageBody;
        private string _Title;
        private string _Subject;
        private string _FromAddress;
        /// <summary>
        /// GetListUsingObjectTreeTags and GetList(bool) filter on this flag; templates left false
        /// never appear in the object-tree lists.
        /// </summary>
        private bool _IsObjectTreeFormat = false;

        /// <summary>
        /// The plain and formatted variants are stored in their own columns and are only loaded and
        /// saved here; the sending methods read _MessageBody instead.
        /// </summary>
        private string _messagePlainText;
        private string _messageFormattedText;

        /// <summary>
        /// The type is stored as its full name from Type.ToString() and the context as its enum
        /// name; LoadDataSpecific reverses both.
        /// </summary>
        private Type _PCNBaseType;
        private ePCNContext _PCNContext;

        /// <summary>
        /// Document IDs joined with '|', for example "12|15"; AddDocumentID appends to it and the
        /// Documents properties parse it.
        /// </summary>
        private string _DocumentIDs;
        /// <summary>
        /// Print template IDs joined with '|'. LoadPrintTemplateWrappers reads it, and
        /// UpdatePrintTemplateIDs rebuilds it from the wrappers at save time.
        /// </summary>
        private string _PrintTemplateIDs;
        /// <summary>
        /// Built by LoadPrintTemplateWrappers; stays null until that method runs with
        /// CommunicationType set to Email.
        /// </summary>
        private List<EmailPrintTemplateWrapper> _PrintTemplateWrappers;

        #endregion

        #region Properties

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// Spells out the multi-word members by hand and falls back to the enum name for the rest.
        /// So Account shows as "Account", not its "Company" description, and Sales shows as
        /// "Sales".
        /// </summary>
        public string ModuleTypeFriendly
        {
            get
            {
                eEmailType t = ModuleType;
                switch (t)
                {
                    case eEmailType.AllModules:
                        return "All Modules";
                    case eEmailType.PurchaseCredit:
                        return "Purchase Credit";
                    case eEmailType.PurchaseInvoice:
                        return "Purchase Invoice";
                    case eEmailType.PurchaseOrder:
                        return "Purchase Order";
                    case eEmailType.SalesOrder:
                        return "Sales Order";
                    case eEmailType.ServiceIncident:
                        return "Service Incident";
                    case eEmailType.EngineerPlanning:
                        return "Engineer Planning";
                    default:
                        return ModuleType.ToString();
                }
            }
        }

        /// <summary>
        /// After a real change the wrappers are rebuilt from the current PrintTemplateIDs, so any
        /// wrapper template choices not yet saved back through UpdateSpecific are replaced. The
        /// rebuild is skipped while CommunicationType is not Email, which leaves the old wrappers
        /// in place; set CommunicationType first if the rebuild matters.
        /// </summary>
        public eEmailType ModuleType
        {
            get
            {
                return _ModuleType;
            }
            set
            {
                if (propertyChangeChecks(this, _ModuleType, value))
                {
                    _ModuleType = value;
                    // Inside a setter, GetCurrentMethod().Name is the accessor name, such as
                    // "set_ModuleType", not the bare property name.
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

                    LoadPrintTemplateWrappers();
                }
            }
        }

        public eCommType CommunicationType
        {
            get
            {
                return _CommType;
            }
            set
            {
                if (propertyChangeChecks(this, _CommType, value))
                {
                    _CommType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public eOffice365EventType Office365EventType
        {
            get
            {
                return _Office365EventType;
            }
            set
            {
                if (propertyChangeChecks(this, _Office365EventType, value))
                {
                    _Office365EventType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// This HTML column is the text ProcessEmailBodyForSending runs through the tag replacer.
        /// </summary>
        [DatabaseFieldName("MessageBody_HTML")]
        public string MessageBody
        {
            get
            {
                return _MessageBody;
            }
            set
            {
                if (propertyChangeChecks(this, _MessageBody, value))
                {
                    _MessageBody = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("MessageBody_PlainText")]
        public string MessagePlainText
        {
            get
            {
                return _messagePlainText;
            }
            set
            {
                if (propertyChangeChecks(this, _messagePlainText, value))
                {
                    _messagePlainText = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("MessageBody_Formatted")]
        public string MessageFormattedText
        {
            get
            {
                return _messageFormattedText;
            }
            set
            {
                if (propertyChangeChecks(this, _messageFormattedText, value))
                {
                    _messageFormattedText = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Title")]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (propertyChangeChecks(this, _Title, value))
                {
                    _Title = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Subject")]
        public string Subject
        {
            get
            {
                return _Subject;
            }
            set
            {
                if (propertyChangeChecks(this, _Subject, value))
                {
                    _Subject = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("FromAddress")]
        public string FromAddress
        {
            get
            {
                return _FromAddress;
            }
            set
            {
                if (propertyChangeChecks(this, _FromAddress, value))
                {
                    _FromAddress = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool IsObjectTreeFormat
        {
            get
            {
                return _IsObjectTreeFormat;
            }
            set
            {
                if (propertyChangeChecks(this, _IsObjectTreeFormat, value))
                {
                    _IsObjectTreeFormat = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// This setter and PCNContext report the plain property name through
        /// afterPropertyChangedCMN, unlike the other setters, which pass the accessor name to
        /// afterPropertyChanged.
        /// </summary>
        public Type PCNBaseType
        {
            get
            {
                return _PCNBaseType;
            }
            set
            {
                if (propertyChangeChecks(this, _PCNBaseType, value))
                {
                    _PCNBaseType = value;
                    afterPropertyChangedCMN(nameof(PCNBaseType));
                }
            }
        }

        public ePCNContext PCNContext
        {
            get
            {
                return _PCNContext;
            }
            set
            {
                if (propertyChangeChecks(this, _PCNContext, value))
                {
                    _PCNContext = value;
                    afterPropertyChangedCMN(nameof(PCNContext));
                }
            }
        }

        /// <summary>
        /// The getter builds a new wrapper on every call, so two reads are never the same instance,
        /// and it returns null while no base type is set. The setter ignores null and a wrapper
        /// whose BaseType is null, so it cannot clear the PCN fields.
        /// </summary>
        public PCNTypeWrapper PCNTypeWrapper
        {
            get
            {
                if (PCNBaseType != null)
                {
                    return new PCNTypeWrapper(PCNBaseType, PCNContext);
                }

                return null;
            }
            set
            {
                if (value != null && value.BaseType != null)
                {
                    PCNBaseType = value.BaseType;
                    PCNContext = value.Context;
                }
            }
        }

        /// <summary>
        /// Clearing the flag does not restore an earlier module: ModuleType becomes None whatever
        /// it was before. Both branches go through the ModuleType setter, so they also rebuild the
        /// wrappers.
        /// </summary>
        public Boolean AllModules
        {
            get
            {
                return ModuleType == eEmailType.AllModules;
            }
            set
            {
                if (value)
                {
                    ModuleType = eEmailType.AllModules;
                }
                else
                {
                    ModuleType = eEmailType.None;
                }
            }
        }

        /// <summary>
        /// Changing the IDs does not reset Documents_CACHED or Documents_NoData_CACHED, so lists
        /// already read keep their earlier contents.
        /// </summary>
        public string DocumentIDs
        {
            get
            {
                return _DocumentIDs;
            }
            set
            {
                if (propertyChangeChecks(this, _DocumentIDs, value))
                {
                    _DocumentIDs = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private List<TDocument> _Documents_NoData;
        [GarroraCacheFlag]
        public bool Documents_NoData_CACHED = false;
        /// <summary>
        /// Loaded at most once per instance. Tokens that don't parse as int are dropped, so
        /// "4||x|9" queries ID in (4, 9). With no valid IDs the cache flag is still set and the
        /// backing field stays as it was, which is null unless it was filled earlier, not an empty
        /// list.
        /// </summary>
        public List<TDocument> Documents_NoData
        {
            get
            {
                if (!Documents_NoData_CACHED)
                {
                    if (!String.IsNullOrEmpty(DocumentIDs))
                    {
                        string[] ids = DocumentIDs.Split('|').Where(o => int.TryParse(o, out _)).ToArray();
                        if (ids.Length > 0)
                        {
                            // Differs from the Documents query only in the last argument passed to
                            // TDocument.GetList.
                            _Documents_NoData = TDocument.GetList(Sql.Format("Select * From Document Where ID in ({0}) {!dad}", string.Join(", ", ids)), this, false);
                        }
                    }

                    Documents_NoData_CACHED = true;
                }

                return _Documents_NoData;
            }
        }

        private List<TDocument> _Documents;
        [GarroraCacheFlag]
        public bool Documents_CACHED = false;
        /// <summary>
        /// Same lazy parse and query as Documents_NoData. UpdateSpecific saves this list only once
        /// it has been read or assigned.
        /// </summary>
        public List<TDocument> Documents
        {
            get
            {
                if (!Documents_CACHED)
                {
                    if (!String.IsNullOrEmpty(DocumentIDs))
                    {
                        string[] ids = DocumentIDs.Split('|').Where(o => int.TryParse(o, out _)).ToArray();
                        if (ids.Length > 0)
                        {
                            _Documents = TDocument.GetList(Sql.Format("Select * From Document Where ID in ({0}) {!dad}", string.Join(", ", ids)), this, true);
                        }
                    }

                    Documents_CACHED = true;
                }

                return _Documents;
            }
            // Assigning replaces the cached list and marks it loaded without touching DocumentIDs,
            // so these documents are saved with the template even if their IDs are not in the
            // stored string.
            set
            {
                _Documents = value;
                Documents_CACHED = true;
            }
        }

        public string PrintTemplateIDs
        {
            get
            {
                return _PrintTemplateIDs;
            }
            set
            {
                if (propertyChangeChecks(this, _PrintTemplateIDs, value))
                {
                    _PrintTemplateIDs = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public List<EmailPrintTemplateWrapper> PrintTemplateWrappers
        {
            get
            {
                return _PrintTemplateWrappers;
            }
            set
            {
                if (propertyChangeChecks(this, _PrintTemplateWrappers, value))
                {
                    _PrintTemplateWrappers = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Called by UpdateSpecific just before the PrintTemplateIDs column is written, so wrapper
        /// choices reach the database. Null wrappers leave the existing IDs alone.
        /// </summary>
        private void UpdatePrintTemplateIDs()
        {
            if (PrintTemplateWrappers == null)
            {
                return;
            }

            PrintTemplateIDs = String.Empty;

            StringBuilder sb = new StringBuilder();
            // Wrappers without a template are skipped, so templates 3, none and 8 become "3|8",
            // and a list with no templates becomes an empty string.
            List<EmailPrintTemplateWrapper> wrappers = PrintTemplateWrappers.Where(o => { return o.PrintTemplate != null; }).ToList();

            // add the print template wrappers
            for (int i = 0; i < wrappers.Count; i++)
            {
                sb.Append(wrappers[i].PrintTemplate.ID.ToString());
                // The separator goes only between items, never after the last one.
                if (i != wrappers.Count - 1)
                {
                    sb.Append("|");
                }
            }

            PrintTemplateIDs = sb.ToString();
        }

        /// <summary>
        /// Appends one ID with a single '|' separator. For example, "4|9" plus 12 gives "4|9|12",
        /// "4|" plus 12 gives "4|12", and an empty or null string gives "12". Duplicates are not
        /// checked, and cached document lists are not refreshed.
        /// </summary>
        public void AddDocumentID(int id)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(DocumentIDs);
            if (sb.Length>0 && sb[sb.Length - 1]!='|')
            {
                sb.Append("|");
            }
            sb.Append(id);


           DocumentIDs= sb.ToString();
        }

        /// <summary>
        /// Finds each '['...']' span, keeps its text with the brackets included, and replaces every
        /// copy of that text with a value read from the current user or from baseObject. Returns
        /// the input unchanged when baseObject is null.
        /// </summary>
        [Obsolete("not used any more, use the TagReplacer class fpound int Garrora.TagReplacement")]
        public string TagReplacement(TBase baseObject, string unformattedString)
        {
            string data = unformattedString;
            if (baseObject == null)
                return data;
            List<TagLocationInfo> listofTags = new List<TagLocationInfo>();
            int i = 0;
            bool found = false;
            TagLocationInfo newTag = null;
            try
            {
                for (i = 0; i < unformattedString.Length; i++)
                {
                    if (unformattedString[i] == '[')
                    {
                        // The inner loop appends characters up to and including the closing ']'
                        // and leaves i just past it. An unclosed '[' runs past the end of the
                        // string; that exception is shown in the message box, and tags collected
                        // before it are still replaced.
                        found = true;
                        newTag = new TagLocationInfo();
                        newTag.tagStart = i;
                        do
                        {
                            found = unformattedString[i] != ']';
                            newTag.tagData += unformattedString[i];
                            i++;
                        } while (found);
                        newTag.tagEnd = i;

                        listofTags.Add(newTag);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            if (listofTags.Count > 0)
            {
                foreach (TagLocationInfo tag in listofTags)
                {
                    object newValue = "";
                    // For "[CURRENTUSER.Staff.EmailAddress]" the split gives "[CURRENTUSER",
                    // "Staff" and "EmailAddress]". Rejoining from index 1 and stripping the
                    // brackets gives the path "Staff.EmailAddress". A tag without a dot keeps the
                    // empty value and is removed from the text.
                    if (tag.tagData.Contains("[CURRENTUSER"))
                    {
                        TBase currentUser = TBase.GetUserInfo().User;

                        string[] userTest = tag.tagData.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                        if (userTest.Length > 1)
                        {
                            string fieldName = "";
                            for (int j = 1; j < userTest.Length; j++)
                            {
                                if (j < userTest.Length - 1)
                                {
                                    fieldName = fieldName + userTest[j] + ".";
                                }
                                else
                                {
                                    fieldName = fieldName + userTest[j];
                                }
                            }

                            string userMember = fieldName.Replace("[", "").Replace("]", "");
                            newValue = ThreadHelper.GetValue(currentUser, userMember);
                            // Any user path that contains "EmailAddress" is wrapped as an HTML
                            // mailto link, with the address used as both the target and the link
                            // text.
                            if(userMember.Contains("EmailAddress"))
                            {
                                newValue = string.Format("<a href=\"mailto:{0}\">{0}</a>", newValue.ToString());
                            }

                        }

                    }
                    else
                    {
                        try
                        {
                            // Brackets and every '#' are stripped, so "[#CompanyName#]" reads the
                            // member CompanyName. Both a null value and a failed read become an
                            // empty string.
                            string member = "";
                            member = tag.tagData.Replace("[", "").ToString().Replace("]", "");
                            member = member.Replace("#", "");
                            //merge field values for the object
                            object value = ThreadHelper.GetValue(baseObject, member);
                            if (value != null)
                            {
                                newValue = value.ToString();
                            }
                            else
                            {
                                newValue = "";
                            }
                        }
                        catch
                        {
                            newValue = "";
                        }
                    }

                    if (newValue != null)
                    {
                        // string.Replace changes every occurrence, so a tag repeated in the text
                        // is fully replaced on its first pass, and later duplicate entries find
                        // nothing left to change.
                        data = data.Replace(tag.tagData, newValue.ToString());
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Maps the Office 365 event type to a new instance created with the parameterless
        /// constructor of the matching class; NA, and any member not listed here, yields null.
        /// </summary>
        public TBase GetBaseObjectTypeFrom365EventType()
        {
            switch (Office365EventType)
            {
                case eOffice365EventType.Diary:
                    return new TDiary();
                case eOffice365EventType.Absent:
                    return new TStaffAbsent();
                case eOffice365EventType.Holiday:
                    return new TStaffVacation();
                case eOffice365EventType.Furlough:
                    return new TStaffFurlough();
                case eOffice365EventType.Job:
                    return new TJob();
                case eOffice365EventType.EngineerPlanning:
                    return new TEngineerPlanning();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sales, Tech and General all map to TIncidentItem. AllModules, Credit, PurchaseInvoice,
        /// PurchaseCredit and None return null, and LoadPrintTemplateWrappers then adds no
        /// wrappers. The mapping must stay in step with GetTypeFromModuleType and
        /// SetTypeWrapperFromEmailType.
        /// </summary>
        public TBase GetBaseObjectFromModuleType()
        {
            switch (ModuleType)
            {
                case eEmailType.Job:
                    return new TJob();
                case eEmailType.EngineerPlanning:
                    return new TEngineerPlanning();
                case eEmailType.PurchaseOrder:
                    return new TPurchaseOrder();
                case eEmailType.Quote:
                    return new TQuote();
                case eEmailType.Sales:
                case eEmailType.Tech:
                case eEmailType.General:
                    return new TIncidentItem();
                case eEmailType.ServiceIncident:
                    return new TServiceIncident();
                case eEmailType.SalesOrder:
                    return new TSalesOrder();
                case eEmailType.Invoice:
                    return new TInvoice();
                case eEmailType.Account:
                    return new TCompany();
                case eEmailType.Contact:
                    return new TContact();
                case eEmailType.Call:
                    return new TCall();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the same type mapping as GetTypeFromModuleType and adds a PCN context for
        /// EngineerPlanning, Sales and Tech; every other type gets None. For an unmapped module, t
        /// stays null and the PCNTypeWrapper setter ignores the wrapper, so the existing PCN fields
        /// survive.
        /// </summary>
        public void SetTypeWrapperFromEmailType()
        {
            Type t = null;
            ePCNContext pcnContext = ePCNContext.None;

            switch (ModuleType)
            {
                case eEmailType.Job:
                    t = typeof(TJob);
                    break;
                case eEmailType.EngineerPlanning:
                    t = typeof(TEngineerPlanning);
                    pcnContext = ePCNContext.EngineerPlanning_Job;
                    break;
                case eEmailType.PurchaseOrder:
                    t = typeof(TPurchaseOrder);
                    break;
                case eEmailType.Quote:
                    t = typeof(TQuote);
                    break;
                case eEmailType.Sales:
                    t = typeof(TIncidentItem);
                    pcnContext = ePCNContext.SalesEnquiry;
                    break;
                case eEmailType.Tech:
                    t = typeof(TIncidentItem);
                    pcnContext = ePCNContext.TechIncident;
                    break;
                case eEmailType.General:
                    t = typeof(TIncidentItem);
                    break;
                case eEmailType.ServiceIncident:
                    t = typeof(TServiceIncident);
                    break;
                case eEmailType.SalesOrder:
                    t = typeof(TSalesOrder);
                    break;
                case eEmailType.Invoice:
                    t = typeof(TInvoice);
                    break;
                case eEmailType.Account:
                    t = typeof(TCompany);
                    break;
                case eEmailType.Contact:
                    t = typeof(TContact);
                    break;
                case eEmailType.Call:
                    t = typeof(TCall);
                    break;

                default:
                    break;
            }

            PCNTypeWrapper = new PCNTypeWrapper(t, pcnContext);
        }

        /// <summary>
        /// Returns the type that GetBaseObjectFromModuleType would instantiate, with null for the
        /// same unmapped modules.
        /// </summary>
        public Type GetTypeFromModuleType()
        {
            switch (ModuleType)
            {
                case eEmailType.Job:
                    return typeof(TJob);
                case eEmailType.EngineerPlanning:
                    return typeof(TEngineerPlanning);
                case eEmailType.PurchaseOrder:
                    return typeof(TPurchaseOrder);
                case eEmailType.Quote:
                    return typeof(TQuote);
                case eEmailType.Sales:
                case eEmailType.Tech:
                case eEmailType.General:
                    return typeof(TIncidentItem);
                case eEmailType.ServiceIncident:
                    return typeof(TServiceIncident);
                case eEmailType.SalesOrder:
                    return typeof(TSalesOrder);
                case eEmailType.Invoice:
                    return typeof(TInvoice);
                case eEmailType.Account:
                    return typeof(TCompany);
                case eEmailType.Contact:
                    return typeof(TContact);
                case eEmailType.Call:
                    return typeof(TCall);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reverses the module-to-type mapping for every type except TIncidentItem. Any type not
        /// listed, including TIncidentItem and null, gives AllModules, so Sales goes to
        /// TIncidentItem and comes back as AllModules.
        /// </summary>
        public static eEmailType GetModuleTypeFromBaseType(Type t)
        {
            if (t == typeof(TJob))
            {
                return eEmailType.Job;
            }
            else if (t == typeof(TEngineerPlanning))
            {
                return eEmailType.EngineerPlanning;
            }
            else if (t == typeof(TPurchaseOrder))
            {
                return eEmailType.PurchaseOrder;
            }
            else if (t == typeof(TQuote))
            {
                return eEmailType.Quote;
            }
            else if (t == typeof(TServiceIncident))
            {
                return eEmailType.ServiceIncident;
            }
            else if (t == typeof(TSalesOrder))
            {
                return eEmailType.SalesOrder;
            }
            else if (t == typeof(TInvoice))
            {
                return eEmailType.Invoice;
            }
            else if (t == typeof(TCompany))
            {
                return eEmailType.Account;
            }
            else if (t == typeof(TContact))
            {
                return eEmailType.Contact;
            }
            else if (t == typeof(TCall))
            {
                return eEmailType.Call;
            }

            return eEmailType.AllModules;
        }

        /// <summary>
        /// Any action not listed falls back to TextMessage rather than None.
        /// </summary>
        public static eCommType GetCommunicationTypeFromPropertyAction(ePropertyActionType propertyAction)
        {
            switch (propertyAction)
            {
                case ePropertyActionType.SMS:
                    return eCommType.TextMessage;
                case ePropertyActionType.Email:
                    return eCommType.Email;
                case ePropertyActionType.Internal:
                    return eCommType.Internal;
                case ePropertyActionType.MSTeams:
                    return eCommType.MSTeams;
                default:
                    return eCommType.TextMessage;
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the wrapper list from scratch: one wrapper marked IsBaseObject for the module's
        /// own document type, plus merge wrappers for related types that the module's object
        /// supports through the IHas interfaces. Each wrapper gets the first stored template whose
        /// Type matches the bracketed name, or null if none matches. Non-email templates return at
        /// once and keep whatever list they had.
        /// </summary>
        public void LoadPrintTemplateWrappers()
        {
            if (CommunicationType != eCommType.Email)
            {
                return;
            }

            // We don't know if the template needs the BaseObject associated so keep a stores list of available print templates
            List<TPrintTemplate> storedPrintTemplates = new List<TPrintTemplate>();
            // Templates are read as Active and in PrintTemplateIDs order, so when two stored
            // templates share a Type the earlier ID wins. IDs that fail to parse or find no record
            // are skipped.
            if (!string.IsNullOrWhiteSpace(PrintTemplateIDs))
            {
                // We don't know the base object if we have a sales order, service incident, invoice, job at this point, so I'm look at all templates that were set
                foreach (string printTemplateId in PrintTemplateIDs.Split('|'))
                {
                    int tmpID = 0;
                    if (int.TryParse(printTemplateId, out tmpID)) // parsing the template id into an int /next step add all print templates available for the type
                    {
                        try
                        {
                            storedPrintTemplates.Add(new TPrintTemplate(tmpID, TBase.eReadOptions.Active));
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                            // nop
                        }
                    }
                }
            }

            // add the data for the template wrappers
            PrintTemplateWrappers = new List<EmailPrintTemplateWrapper>();
            // When this is null, every 'is' test below fails, the new list stays empty, and the
            // reordering lambda never runs.
            TBase baseObject = GetBaseObjectFromModuleType();
            if (baseObject is TInvoice)
            {
                addModuleTemplates("[Invoice]", new TInvoice());
            }
            else if (baseObject is TJob)
            {
                addModuleTemplates("[Job]", new TJob());
            }
            else if (baseObject is TPurchaseCredit)
            {
                addModuleTemplates("[PurchaseCredit]", new TPurchaseCredit());
            }
            else if (baseObject is TPurchaseInvoice)
            {
                addModuleTemplates("[PurchaseInvoice]", new TPurchaseInvoice());
            }
            else if (baseObject is TPurchaseOrder)
            {
                addModuleTemplates("[PurchaseOrder]", new TPurchaseOrder());
            }
            else if (baseObject is TQuote)
            {
                addModuleTemplates("[Quote]", new TQuote());
            }
            else if (baseObject is TSalesOrder)
            {
                addModuleTemplates("[SalesOrder]", new TSalesOrder());
            }
            else if (baseObject is TServiceIncident)
            {
                addModuleTemplates("[ServiceIncident]", new TServiceIncident());
            }
            // Each call adds a wrapper only when the module object implements the named interface.
            addMergeTemplates<Garrora.Interfaces.IHasInvoices>("[Invoice]", new TInvoice());
            // A job module already has its [Job] wrapper from the branch above, so skipping it
            // here avoids a second one.
            if (!(baseObject is TJob))
            {
                addMergeTemplates<Garrora.Interfaces.IHasJobSheets>("[Job]", new TJob());
            }
            addMergeTemplates<Garrora.Interfaces.IHasProjects>("[Project]", new TProject());
            addMergeTemplates<Garrora.Interfaces.IHasPurchaseCredits>("[PurchaseCredit]", new TPurchaseCredit());
            addMergeTemplates<Garrora.Interfaces.IHasPurchaseInvoices>("[PurchaseInvoice]", new TPurchaseInvoice());
            addMergeTemplates<Garrora.Interfaces.IHasPurchaseOrders>("[PurchaseOrder]", new TPurchaseOrder());
            addMergeTemplates<Garrora.Interfaces.IHasQuotes>("[Quote]", new TQuote());
            addMergeTemplates<Garrora.Interfaces.IHasSalesOrders>("[SalesOrder]", new TSalesOrder());
            addMergeTemplates<Garrora.Interfaces.IHasSalesOrders>("[ServiceIncident]", new TServiceIncident());


            // Local functions may be declared after their calls; they capture storedPrintTemplates
            // and baseObject. The 'is object' test below is only a non-null check.
            void addModuleTemplates(string templateType, TBase moduleBaseObject)
            {
                if (moduleBaseObject != null)
                {
                    TPrintTemplate printTemplate = storedPrintTemplates.FirstOrDefault(o => { return o.Type.Equals(templateType); });
                    PrintTemplateWrappers.Add(new EmailPrintTemplateWrapper(moduleBaseObject, printTemplate) { IsBaseObject = true });
                }
            }
            void addMergeTemplates<Tinterface>(string templateType, TBase moduleBaseObject)
            {
                if ((baseObject is Tinterface) && moduleBaseObject is object)
                {
                    TPrintTemplate printTemplate = storedPrintTemplates.FirstOrDefault(o => { return o.Type.Equals(templateType); });
                    PrintTemplateWrappers.Add(new EmailPrintTemplateWrapper(moduleBaseObject, printTemplate));
                }
            }

            // make sure invoice or job is first
            EmailPrintTemplateWrapper wrapper = PrintTemplateWrappers.FirstOrDefault(o => { return o.ModuleBaseObject.GetType() == baseObject.GetType(); });
            // Moves the first wrapper whose object has the same runtime type as the module object
            // to index 0. When it is already first, the order is unchanged.
            if (wrapper != null)
            {
                int indexOfItem = PrintTemplateWrappers.IndexOf(wrapper);
                PrintTemplateWrappers.RemoveAt(indexOfItem);
                PrintTemplateWrappers.Insert(0, wrapper);
            }
        }

        #region Email Template Conversion

        /// <summary>
        /// Replaces '['...']' tags in the HTML body, using '.' as the path separator, with values
        /// from baseObject; the plain-text and formatted bodies are not used.
        /// </summary>
        public string ProcessEmailBodyForSending(TBase baseObject)
        {
            // Use the object tree format
            Garrora.TagReplacement.TagReplacer tagReplacer = new Garrora.TagReplacement.TagReplacer(baseObject, this._MessageBody, '[', ']', '.', false, false, false);
            return tagReplacer.FormattedString;
        }

        /// <summary>
        /// Same replacement as the body, applied to the subject.
        /// </summary>
        public string ProcessEmailSubjectForSending(TBase baseObject)
        {
            // Use the object tree format
            Garrora.TagReplacement.TagReplacer tagReplacer = new Garrora.TagReplacement.TagReplacer(baseObject, this._Subject, '[', ']', '.', false, false, false);
            return tagReplacer.FormattedString;
        }
        #endregion

        #region constructors

        /// <summary>
        /// An ID of -1 reads nothing. Any ID above zero loads the row during construction, after
        /// history and locking have been turned off.
        /// </summary>
        public TCommunicationTemplate() : this(-1, eReadOptions.none) { }
        public TCommunicationTemplate(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            UseLockingForThisObject = false;
            if (ItemID > 0) { ReadDatabase(); }
        }

        #endregion

        #region Methods

        #region GetList

        /// <summary>
        /// Every overload funnels its SQL into the private GetList(string). Module filters compare
        /// the quoted int, for example Job as '6', and also accept AllModules ('5'), so templates
        /// for all modules appear in every module-filtered list.
        /// </summary>
        public static List<TCommunicationTemplate> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        public static List<TCommunicationTemplate> GetListUsingObjectTreeTags(eEmailType emailType, eCommType communicationType)
        {
            // Restricted to object-tree templates of one communication type, for one module or for
            // all modules.
            return GetList(Sql.Format("select * from {0} where IsObjectTreeFormat = {true} and [CommunicationType] = {1} and ([ModuleType]='{2}' or [ModuleType]='{3}') {!dad} ", DatabaseTableName, (int)communicationType, (int)emailType, (int)eEmailType.AllModules));
        }

        /// <summary>
        /// pcnBaseType must not be null, because its ToString() builds the filter. It matches the
        /// full type name and context name that UpdateSpecific stores, and AllModules templates are
        /// included whatever their PCN values.
        /// </summary>
        public static List<TCommunicationTemplate> GetListUsingObjectTreeTags(Type pcnBaseType, ePCNContext pcnContext)
        {
            return GetList(Sql.Format("select * from {0} where IsObjectTreeFormat = {true} and ((PCNBaseType = '{1}' and PCNContext = '{2}') or [ModuleType]='{3}') {!dad} ", DatabaseTableName, pcnBaseType.ToString(), pcnContext.ToString(), (int)eEmailType.AllModules));
        }

        public static List<TCommunicationTemplate> GetListUsingObjectTreeTags()
        {
            return GetList(Sql.Format("select * from {0} where IsObjectTreeFormat = {true} {!dad} ", DatabaseTableName));
        }

        /// <summary>
        /// Sql.Format first turns "{true}" or "{false}" into its literal, and the result is then
        /// inserted as the filter value.
        /// </summary>
        public static List<TCommunicationTemplate> GetList(bool objectTreeList)
        {
            string version3Required = objectTreeList ? "{true}" : "{false}";
            return GetList(Sql.Format("select * from {0} where IsObjectTreeFormat = {1} {!dad}", DatabaseTableName, Sql.Format(version3Required)));
        }

        public static List<TCommunicationTemplate> GetList(eCommType communicationType)
        {
            return GetList(Sql.Format("select * from {0} where [CommunicationType] = {1} {!dad}", DatabaseTableName, (int)communicationType));
        }

        public static List<TCommunicationTemplate> GetList(eCommType communicationType, eEmailType emailType)
        {
            return GetList(Sql.Format("select * from {0} where [CommunicationType] = {1} and ([ModuleType]='{2}' or [ModuleType]='{3}') {!dad}", DatabaseTableName, (int)communicationType, (int)emailType, (int)eEmailType.AllModules));
        }

        public static List<TCommunicationTemplate> GetList(eEmailType emailType)
        {
            return GetList(Sql.Format("select * from {0} where ([ModuleType]='{1}' or [ModuleType]='{2}') {!dad}", DatabaseTableName, (int)emailType, (int)eEmailType.AllModules));
        }

        /// <summary>
        /// Matches the event type by name, as UpdateSpecific stores it.
        /// </summary>
        public static List<TCommunicationTemplate> GetList(eOffice365EventType office365EventType)
        {
            return GetList(Sql.Format("select * from {0} where [Office365EventType]='{1}' {!dad}", DatabaseTableName, office365EventType.ToString()));
        }

        /// <summary>
        /// Reads each row into a new template through LoadData. MAX_ITEMS of -1 means no row limit.
        /// A null reader gives an empty list. The finally block passes the container to GetListEnd
        /// on every path, including the rethrown exception.
        /// </summary>
        private static List<TCommunicationTemplate> GetList(string sqlText)
        {
            TCommunicationTemplate myItem = new TCommunicationTemplate();
            List<TCommunicationTemplate> myList = new List<TCommunicationTemplate>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            int MAX_ITEMS = -1;

            try
            {
                dbc = GetListStart(sqlText, null, null, false);
                if (dbc.dataReader == null)
                    return myList;
                int itemCount = 0;
                while (dbc.dataReader.Read())
                {
                    itemCount++;
                    myItem = new TCommunicationTemplate();
                    myItem.LoadData(dbc.dataReader, false);
                    myList.Add(myItem);
                    if (MAX_ITEMS >= 0)
                        if (itemCount >= MAX_ITEMS) break;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                GetListEnd(dbc, null);
            }
            return myList;
        }
        #endregion

        /// <summary>
        /// Archive keeps the row instead of deleting it.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            // reutn deleted status as will be updated in logical tables
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Writes the columns only when something changed or a draft is saved. Storage formats
        /// differ by field: ModuleType as the enum value, CommunicationType as an int,
        /// Office365EventType and PCNContext as names, PCNBaseType as its full name or null.
        /// DoUpdate returns the ID and version, which may be new.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList cols = new ArrayList();
            int newVersionNumber = this.VersionNumber;

            if (SomethingChanged || isDraft)
            {
                cols.Add(new columnInfo("ModuleType", this.ModuleType));
                cols.Add(new columnInfo("MessageBody_HTML", this.MessageBody));
                cols.Add(new columnInfo("MessageBody_PlainText", this.MessagePlainText));
                cols.Add(new columnInfo("MessageBody_Formatted", this.MessageFormattedText));
                cols.Add(new columnInfo("Title", this.Title));
                cols.Add(new columnInfo("FromAddress", this.FromAddress));
                cols.Add(new columnInfo("Subject", this.Subject));
                cols.Add(new columnInfo("CommunicationType", (int)this.CommunicationType));
                cols.Add(new columnInfo("Office365EventType", this.Office365EventType.ToString()));
                cols.Add(new columnInfo("IsObjectTreeFormat", this.IsObjectTreeFormat));
                cols.Add(new columnInfo("PCNBaseType", this.PCNBaseType?.ToString()));
                cols.Add(new columnInfo("PCNContext", this.PCNContext.ToString()));
                cols.Add(new columnInfo("DocumentIDs", this.DocumentIDs));

                // Refreshing the IDs from the wrappers here makes template choices made through
                // the wrappers persist.
                this.UpdatePrintTemplateIDs();
                cols.Add(new columnInfo("PrintTemplateIDs", this.PrintTemplateIDs));

                this.ID = DoUpdate(cols, ref newVersionNumber, isDraft);
                this.VersionNumber = newVersionNumber;
            }

            // make sure all linked documents are saved
            if (this.Documents_CACHED && this.Documents != null)
            {
                // Runs even when the template itself is unchanged. Only the Documents list is
                // saved, and only once it has been read or assigned; Documents_NoData is never
                // saved.
                foreach (TDocument document in Documents)
                {
                    document.Update();
                }
            }
        }

        /// <summary>
        /// Writes the fields directly, so no change notifications fire and no wrapper rebuild runs
        /// per field. The single LoadPrintTemplateWrappers call at the end needs ModuleType,
        /// CommunicationType and PrintTemplateIDs already set. A missing column surfaces as
        /// IndexOutOfRangeException, and fields read before it keep their new values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                this._ModuleType = (eEmailType)AssignValue((int)this._ModuleType, dr["ModuleType"]);
                this._CommType = (eCommType)AssignValue((int)this._CommType, dr["CommunicationType"]);
                this._messagePlainText = AssignValue(this._messagePlainText, dr["MessageBody_PlainText"]);
                this._messageFormattedText = AssignValue(this.MessageFormattedText, dr["MessageBody_Formatted"]);
                this._MessageBody = AssignValue(this._MessageBody, dr["MessageBody_HTML"]);
                this._Title = AssignValue(this._Title, dr["Title"]);
                this._FromAddress = AssignValue(this._FromAddress, dr["FromAddress"]);
                this._Subject = AssignValue(this._Subject, dr["Subject"]);

                this._Office365EventType = eOffice365EventType.NA;
                // A name that fails to parse leaves the out field at its default, which is NA,
                // because NA is 0.
                Enum.TryParse<eOffice365EventType>(AssignValue(eOffice365EventType.NA.ToString(), dr["Office365EventType"]), out this._Office365EventType);
                this._IsObjectTreeFormat = AssignValue(this._IsObjectTreeFormat, dr["IsObjectTreeFormat"]);

                string pcnBaseTypeStr = "";
                pcnBaseTypeStr = AssignValue(pcnBaseTypeStr, dr["PCNBaseType"]);
                // The type is looked up by full name only in the assembly that defines TBase; a
                // name not found there gives null, and any exception is ignored.
                if (!String.IsNullOrEmpty(pcnBaseTypeStr))
                {
                    try
                    {
                        Assembly asmbly = Assembly.GetAssembly(typeof(TBase));
                        this._PCNBaseType = asmbly.GetType(pcnBaseTypeStr);
                    }
                    catch
                    {
                    }
                }
                // An unparseable context leaves the field at the enum's default value.
                _ = Enum.TryParse<ePCNContext>(AssignValue(ePCNContext.None.ToString(), dr["PCNContext"]), out this._PCNContext);

                this._DocumentIDs = AssignValue(this._DocumentIDs, dr["DocumentIDs"]);
                this._PrintTemplateIDs = AssignValue(this._PrintTemplateIDs, dr["PrintTemplateIDs"]);

                this.LoadPrintTemplateWrappers();
            }
            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        #endregion

        #region Insert Default Templates
        /// <summary>
        /// Adds one new text-message template on every call, so calling twice creates two. Its body
        /// uses '#'-wrapped tags, and IsObjectTreeFormat stays false, so the object-tree lists
        /// never return it. ModuleType is set while the type is still the default Email, so
        /// wrappers are built then; with no stored IDs they carry no templates.
        /// </summary>
        public static void InsertDefaults()
        {
            TCommunicationTemplate newTemplate = new TCommunicationTemplate();
            newTemplate.Add();
            newTemplate.MessageBody = "Company: #CompanyName#\r\nLocation: #Company.MainAddress.AddressOneLine#\r\nJobNo: #FullJobNumber#\r\nWork: #Description_PlainText#";
            newTemplate.Title = "Jobsheet Text Message";
            newTemplate.ModuleType = eEmailType.General;
            newTemplate.CommunicationType = eCommType.TextMessage;
            newTemplate.Update();
        }
        #endregion

        /// <summary>
        /// Holds one bracketed span found by TagReplacement; tagData includes the brackets because
        /// Replace searches for that exact text.
        /// </summary>
        private class TagLocationInfo
        {
            public int tagStart;
            public int tagEnd;
            public string tagData = String.Empty;
        }


    }
}
