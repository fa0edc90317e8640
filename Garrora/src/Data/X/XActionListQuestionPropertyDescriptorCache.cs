/*
 * Exposes action-list answers as extra read-only properties on record types through the
 * System.ComponentModel type-descriptor mechanism, so they appear alongside the type's real
 * properties. The provider wraps T's default provider and returns a descriptor that, when
 * TConst.GARRORA4_INIT_RUN is set, lists synthesized descriptors ahead of the ordinary ones. Those
 * synthesized descriptors come from a per-connection cache that builds them once per type from T's
 * action-list group and keeps them until ClearCache runs. Each synthesized descriptor reads its
 * value at call time by matching the number in its name against the record's ActionListItemLinks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Garrora.Data.X.Interfaces;
namespace Garrora.Data.X {
    /// <summary>
    /// Delegates to the provider that TypeDescriptor reports for T when this instance is built, so
    /// the wrapped descriptor starts from T's own metadata.
    /// </summary>
    internal class XActionListAnswerProvider<T> : TypeDescriptionProvider where T : IXActionListAnswerProvider, new() {
        private TypeDescriptionProvider _baseProvider;

        public XActionListAnswerProvider()
            : base() {

            _baseProvider = TypeDescriptor.GetProvider(typeof(T));
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance) {

            // objectType is passed through but instance is not, so the base descriptor is always
            // the type-level one.
            return new XActionListAnswerTypeDescriptor<T>(_baseProvider.GetTypeDescriptor(objectType));
        }
    }

    public class XActionListAnswerTypeDescriptorBase : CustomTypeDescriptor {

        public XActionListAnswerTypeDescriptorBase(ICustomTypeDescriptor parent) : base(parent) { }
    }

    public class XActionListAnswerTypeDescriptor<T> : XActionListAnswerTypeDescriptorBase where T : IXActionListAnswerProvider, new() {
        public static PropertyDescriptorCollection baseProps = null;
        public XActionListAnswerTypeDescriptor(ICustomTypeDescriptor parent) : base(parent) { }

        public override PropertyDescriptorCollection GetProperties() {

            return this.GetProperties(new Attribute[0]);
        }
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes) {
            // baseProps is static per closed generic type, so it holds only the unfiltered set and is
            // reused for unfiltered calls; filtered calls ask the parent each time.
            PropertyDescriptorCollection ownProps;
            if (attributes == null || attributes.Length == 0) {
                if (baseProps == null) {
                    baseProps = base.GetProperties(attributes);
                }
                ownProps = baseProps;
            } else {
                ownProps = base.GetProperties(attributes);
            }

            var propList = new List<PropertyDescriptor>();

            // Synthesized descriptors go first, then T's own; when the flag is false only T's own
            // properties are returned, and the collection array is rebuilt on every call.
            if (TConst.GARRORA4_INIT_RUN) {
                propList.AddRange(TContext.Current.ConnectionSpecificData.ActionListQuestionPropertyDescriptorCache.GetPDs<T>(attributes));
            }


            foreach (PropertyDescriptor prop in ownProps) {
                propList.Add(prop);
            }

            return new PropertyDescriptorCollection(propList.ToArray());
        }
    }

    public abstract class XActionListAnswerPropertyDescriptorBase : PropertyDescriptor {
        public XActionListAnswerPropertyDescriptorBase(MemberDescriptor md) : base(md) { }
        public XActionListAnswerPropertyDescriptorBase(MemberDescriptor md, Attribute[] attrs) : base(md, attrs) { }
        public XActionListAnswerPropertyDescriptorBase(string name, Attribute[] attrs) : base(name, attrs) { }

        public string ActionListName {get;protected set;}
    }
    internal class XActionListAnswerPropertyDescriptor<T> : XActionListAnswerPropertyDescriptorBase {

        public XActionListAnswerPropertyDescriptor(MemberDescriptor md) : base(md) { }

        public XActionListAnswerPropertyDescriptor(MemberDescriptor md, Attribute[] attrs) : base(md, attrs) { }

        public XActionListAnswerPropertyDescriptor(string name, Attribute[] attrs, string actionListName) : base(name, attrs)
        {
            ActionListName = actionListName;
        }

        public override bool CanResetValue(object component) {
            return false;
        }

        public override Type ComponentType {
            get { return typeof(T); }
        }

        public override object GetValue(object component) {
            // Returns an empty string (false for bool-typed item fields) when the record has no
            // links, the name does not parse, or no link matches.
            object value = this.PropertyType == typeof(bool) ? (object)false : "";

            if (component is IXActionListAnswerProvider) {
                IXActionListAnswerProvider item = component as IXActionListAnswerProvider;

                if(item.ActionListItemLinks != null) {
                    // For a descriptor named AL_QUESTION_42, 42 is matched against each link's
                    // ActionListItemLinkItemID and that link's ActionListItemAnswer is returned;
                    // for AL_ITEM_7, 7 is matched against ActionListItemTemplateID and that link's
                    // Complete flag is returned.
                    if (this.Name.Contains("AL_QUESTION_")) {

                        int linkitemid = 0;
                        // Replace strips every occurrence of the prefix, so any leftover
                        // non-numeric text makes TryParse fail and the default value stays.
                        if (int.TryParse(this.Name.Replace("AL_QUESTION_", ""), out linkitemid)) {
                            // Find yields the first matching link, so later links with the same id
                            // are not read.
                            var link = item.ActionListItemLinks.Find((o) => { return o.ActionListItemLinkItemID == linkitemid; });

                            if (link != null) {
                                value = link.ActionListItemAnswer;
                            }
                        }

                    } else if (this.Name.Contains("AL_ITEM_")) {
                        int itemid = 0;
                        if (int.TryParse(this.Name.Replace("AL_ITEM_", ""), out itemid)) {
                            var link = item.ActionListItemLinks.Find((o) => { return o.ActionListItemTemplateID == itemid; });

                            if (link != null) {
                                value = link.Complete;
                            }
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// These descriptors are read-only views: IsReadOnly is true, CanResetValue is false, and
        /// SetValue and ResetValue do nothing.
        /// </summary>
        public override bool IsReadOnly {
            get {
               return true;
            }
        }

        /// <summary>
        /// The type comes from the name alone: AL_ITEM_ names report bool, matching the Complete
        /// flag, and every other name reports string; GetValue picks its default from this.
        /// </summary>
        public override Type PropertyType {
            get {
                if (this.Name.Contains("AL_ITEM_")) {
                    return typeof(bool);
                } else {
                    return typeof(string);
                }
                
            }
        }

        public override void ResetValue(object component) {

        }

        public override void SetValue(object component, object value) {

        }

        public override bool ShouldSerializeValue(object component) {
            return false;
        }




    }

    public class XActionListQuestionPropertyDescriptorCache {

        /// <summary>
        /// Keyed by record type, then by descriptor name; the outer dictionary is also the lock
        /// object shared by ClearCache and GetPDs.
        /// </summary>
        private Dictionary<Type, Dictionary<string, XActionListAnswerPropertyDescriptorBase>> cache = new Dictionary<Type, Dictionary<string, XActionListAnswerPropertyDescriptorBase>>();

        /// <summary>
        /// After clearing, the next GetPDs call for each type rebuilds its descriptors from the
        /// current action lists.
        /// </summary>
        public void ClearCache() {
            lock(cache) {
                cache.Clear();
            }
        }

        public List<XActionListAnswerPropertyDescriptorBase> GetPDs<T>(Attribute[] attributes) where T : IXActionListAnswerProvider, new() {
            lock (cache) {
                // Built once per T: the attributes of the first call are copied into every
                // descriptor, and later calls return the same descriptors whatever attributes they
                // pass.
                if (cache.ContainsKey(typeof(T)) == false) { 
                    var props = new List<XActionListAnswerPropertyDescriptorBase>();
                    // A new T is created only to read its ActionListGroup, which is why T needs a
                    // parameterless constructor.
                    var checkList = new T();
                    
                    foreach (var actionList in TActionList.GetList(checkList.ActionListGroup, true)) {
                        // Only links of type Question become AL_QUESTION_ descriptors, named by
                        // the link's ID; every item of the list becomes an AL_ITEM_ descriptor
                        // named by the item's ID.
                        foreach (var link in actionList.ItemLinks.FindAll((o) => { return o.LinkType == TActionListItemLink.eLinkType.Question; })) {

                            //Get list with added attribute for this action list question
                            var attrsList = new List<Attribute>(attributes);
                            // The question text, or -blank question- when it is null or empty, is
                            // passed to GarroraReportOptions and attached to this descriptor only.
                            attrsList.Add(new GarroraReportOptions(true, false, string.IsNullOrEmpty(link.QuestionText) ? "-blank question-" : link.QuestionText));
                            // Each descriptor records the owning list's Description as its
                            // ActionListName.
                            props.Add(new XActionListAnswerPropertyDescriptor<T>("AL_QUESTION_" + link.ID.ToString(), attrsList.ToArray(), actionList.Description));
                        }

                        foreach (var item in actionList.Items) {


                            //Get list with added attribute for this action list item
                            var attrsList = new List<Attribute>(attributes);
                            attrsList.Add(new GarroraReportOptions(true, false, string.IsNullOrEmpty(item.Description) ? "-blank item-" : item.Description));
                            props.Add(new XActionListAnswerPropertyDescriptor<T>("AL_ITEM_" + item.ID.ToString(), attrsList.ToArray(),actionList.Description));
                        }
                    }

                    //Remove duplicates
                    var dd = new Dictionary<string, XActionListAnswerPropertyDescriptorBase>();
                    // Names repeat when the same ID occurs in more than one list of the group; the
                    // first descriptor for a name is kept, so its ActionListName and text come
                    // from the earliest list.
                    foreach (var item in props) {
                        if (dd.ContainsKey(item.Name) == false) {
                            dd.Add(item.Name, item);
                        }
                    }

                    cache[typeof(T)] = dd;

                }


                if (cache.ContainsKey(typeof(T))) {
                    // ToList copies the values into a new list, but the descriptor objects
                    // themselves are shared by every caller for that type.
                    return cache[typeof(T)].Values.ToList();
                } else {
                    return null;
                }
            }
        }



    }
}
