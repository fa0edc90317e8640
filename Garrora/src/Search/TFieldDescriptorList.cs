/*
 * Builds the lists of searchable fields for a type by reflecting over its public members and their
 * GarroraCanFilterAttribute. The constructor fills two lists, one without and one with members
 * marked internal. Each list gets the type's members first and then its direct base type's,
 * appended in that order. Each kept field holds a constant whose string value is resolved to a
 * descriptor through TSearch.GetFieldDescriptor. A field marked as a classification expands into
 * one cloned descriptor per classification found for its table, so one member can add many
 * entries. The current database type from TContext decides which members take part.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    public class TFieldDescriptorList
    {
        private List<TFieldDescriptor> _FieldDescriptors;
        private List<TFieldDescriptor> _FieldDescriptorsIncludingInternal;
        public List<TFieldDescriptor> FieldDescriptors
        {
            get
            {
                return _FieldDescriptors;
            }
        }

        public List<TFieldDescriptor> FieldDescriptorsIncludingInternal
        {
            get
            {
                return _FieldDescriptorsIncludingInternal;
            }
        }

        public TFieldDescriptorList(Type t)
        {
            _FieldDescriptors = new System.Collections.Generic.List<TFieldDescriptor>();
            _FieldDescriptorsIncludingInternal = new System.Collections.Generic.List<TFieldDescriptor>();

            AddFields(t, false, _FieldDescriptors);
            // AddFields runs once per list, so the classification queries run again for the second
            // list and each list gets its own classification clones.
            AddFields(t, true, _FieldDescriptorsIncludingInternal);

            if (t.BaseType != null)
            {
                AddFields(t.BaseType, false, _FieldDescriptors);
                AddFields(t.BaseType, true, _FieldDescriptorsIncludingInternal);
            }
        }
        /// <summary>
        /// Walks the public members. Only the first GarroraCanFilterAttribute on each member is
        /// used. Nested types are searched recursively whether or not they carry the attribute.
        /// </summary>
        private void AddFields(System.Type t, bool includeInternal, List<TFieldDescriptor> _list)
        {
            // GetMembers with no flags returns public members only, so non-public constants are
            // never considered.
            System.Reflection.MemberInfo[] members = t.GetMembers();

            //go through all members...
            foreach (System.Reflection.MemberInfo m in members)
            {
                // These defaults apply when a member has no GarroraCanFilterAttribute: not
                // filterable, not internal and usable on any database. So among such members only
                // nested types get past the checks below.
                bool canFilter = false;
                bool framework = false;

                bool isClassification = false;
                bool isFreeClassification = false;
                bool isDefault = false;
                    
                // Null means no database restriction; a list limits the member to the database
                // types it names.
                List<Core.eDatabaseType> DBTypes = null;

                Data.eClassificationFreeType freeType = Data.eClassificationFreeType.Text;

                foreach (System.Attribute attr in System.Attribute.GetCustomAttributes(m))
                {
                    if (attr is GarroraCanFilterAttribute)
                    {
                        canFilter = ((GarroraCanFilterAttribute)attr).CanFilter;
                        framework = ((GarroraCanFilterAttribute)attr).Internal;

                        isClassification = ((GarroraCanFilterAttribute)attr).IsClassification;
                        isFreeClassification = ((GarroraCanFilterAttribute)attr).IsFreeClassification;

                        freeType = ((GarroraCanFilterAttribute)attr).FreeType;

                        isDefault = ((GarroraCanFilterAttribute)attr).IsDefault;
                        
                        DBTypes = ((GarroraCanFilterAttribute)attr).DBTypes;

                        break;
                    }
                }

                // Internal members pass only when includeInternal is true, which is the single
                // difference between the two lists the constructor builds.
                if ((DBTypes == null || DBTypes.Contains(TContext.Current.DbConfig.DatabaseType)) && (!framework || includeInternal))
                {
                    if (canFilter || m.MemberType == System.Reflection.MemberTypes.NestedType)
                    {
                        if (m.MemberType == System.Reflection.MemberTypes.NestedType)
                        {
                            // GetNestedType with the default flags finds public nested types,
                            // matching the public members GetMembers returned.
                            Type subType = t.GetNestedType(m.Name);
                            AddFields(subType, includeInternal, _list);
                        }
                        else if (m.MemberType == System.Reflection.MemberTypes.Field)
                        {

                            if (isClassification == true)
                            {
                                //find the field..
                                System.Reflection.FieldInfo field = t.GetField(m.Name);
                                // The field is looked up on the type and, when not found there, on
                                // its direct base type before its constant is read.
                                if (field == null && t.BaseType != null)
                                    field = t.BaseType.GetField(m.Name);

                                // The constant's string value keys the descriptor lookup.
                                // GetRawConstantValue works only on literal fields, so the member
                                // has to be declared const.
                                TFieldDescriptor fieldDescriptor = TSearch.GetFieldDescriptor(field.GetRawConstantValue().ToString());

                                //setup to retrieve the list of classifications...
                                List<Data.TClassification> classifications = new List<Data.TClassification>();

                                // The template's DisplayName doubles as the classification table
                                // name. The mapping below only changes the name passed to the
                                // classification queries; for example "Purchase Order" becomes
                                // "PurchaseOrder". The original DisplayName is still used for the
                                // labels built later, and names not listed are passed as they are.
                                string classificationtable = fieldDescriptor.DisplayName;
                                //below is a hack to get past the CRM Customer name change..
                                if (classificationtable == "Customer" || classificationtable == "Supplier")
                                    classificationtable = "Company";
                                else if (classificationtable == "Purchase Invoice") { classificationtable = "PurchaseInvoice"; }
                                else if (classificationtable == "Purchase Order") { classificationtable = "PurchaseOrder"; }
                                else if (classificationtable == "Purchase Credit") { classificationtable = "PurchaseCredit"; }
                                else if (classificationtable == "Delivery Address") {  classificationtable = "Address"; }

                                //Get a list of classifications in use in the target table..
                                List<Data.TClassification> inUse = Data.TClassification.GetAllInUse(classificationtable);
                                //Get a list of default classifications for the target table..
                                List<Data.TClassification> defaults = Data.TClassification.GetDefaultList(classificationtable);

                                // Free classifications must also match the FreeType from the
                                // attribute. For example, a member asking for Text keeps only Free
                                // and FreeMulti entries whose FreeType is Text. Otherwise only
                                // Single and Multi entries are kept.
                                if (isFreeClassification == true)
                                {
                                    //Filter the list of classification to only return free classification values
                                    inUse = inUse.FindAll(delegate(Data.TClassification tmpClassifications) { return ((tmpClassifications.ClassificationType == Data.eClassificationType.Free || tmpClassifications.ClassificationType == Data.eClassificationType.FreeMulti) && tmpClassifications.FreeType == freeType); });
                                    //Filter the list of classification to only return free classification values
                                    defaults = defaults.FindAll(delegate(Data.TClassification tmpClassifications) { return ((tmpClassifications.ClassificationType == Data.eClassificationType.Free || tmpClassifications.ClassificationType == Data.eClassificationType.FreeMulti) && tmpClassifications.FreeType == freeType); });
                                }
                                else
                                {
                                    //Filter the list of classification to only return normal classification values
                                    inUse = inUse.FindAll(delegate(Data.TClassification tmpClassifications) { return (tmpClassifications.ClassificationType == Data.eClassificationType.Multi || tmpClassifications.ClassificationType == Data.eClassificationType.Single); });
                                    //Filter the list of classification to only return normal classification values
                                    defaults = defaults.FindAll(delegate(Data.TClassification tmpClassifications) { return (tmpClassifications.ClassificationType == Data.eClassificationType.Multi || tmpClassifications.ClassificationType == Data.eClassificationType.Single); });
                                }
                                // Add the classifications in use, ignoring duplicates as we go
                                foreach (Data.TClassification tmpC in inUse)
                                {
                                    // Duplicates are detected by ID, so the first in-use entry
                                    // seen for an ID wins.
                                    if (classifications.Find(delegate(Data.TClassification tmpClassifications) { return tmpClassifications.ID == tmpC.ID; }) == null)
                                    {
                                        classifications.Add(tmpC);
                                    }
                                }

                                //now work out what classifications are in defaults, but not in use
                                foreach (Data.TClassification defc in defaults)
                                {
                                    // Defaults are compared with the filtered in-use list, so
                                    // in-use entries come first and unused defaults follow in
                                    // their own order. For example, in-use IDs 3, 5, 3 and default
                                    // IDs 5, 7 give 3, 5, 7.
                                    bool found = false;
                                    //for each default classification...
                                    foreach (Data.TClassification uc in inUse)
                                    {
                                        if (uc.ID == defc.ID)
                                        {
                                            //found a match
                                            found = true;
                                            break;
                                        }
                                    }

                                    if (!found)
                                    {
                                        //this default classification is not in use but we want it on the search list
                                        classifications.Add(defc);
                                    }
                                }

                                // OK add the list of classification back into the template
                                foreach (Data.TClassification tmpClassification in classifications)
                                {
                                    // Each entry is a clone, so the template keeps its own
                                    // DisplayName and Classification. For example, template
                                    // "Customer" with a classification described "Sales Area"
                                    // becomes "Customer.Sales Area".
                                    TFieldDescriptor newFna = fieldDescriptor.Clone();
                                    newFna.DisplayName = fieldDescriptor.DisplayName + "." + tmpClassification.Description;
                                    newFna.Classification = tmpClassification;

                                    _list.Add(newFna);
                                }
                            }
                            else
                            {
                                // Plain fields add the looked-up descriptor itself, not a clone,
                                // after setting isDefault from the attribute.
                                TFieldDescriptor fd = TSearch.GetFieldDescriptor(t.GetField(m.Name).GetRawConstantValue().ToString());
                                fd.isDefault = isDefault;
                                _list.Add(fd);
                            }
                        }
                    }
                }
            }
        }

    }
}
