/*
 * Base for report objects, with helpers that turn search criteria into grouping keys and split
 * result lists by those keys. CalculateGroups walks a criteria tree and emits CLASSIFICATION:<id>
 * keys for classification header fields, or FieldName|FieldName|DisplayName keys for job fields.
 * BreakupListsByGroups takes the part of each key before the first | and splits the results level
 * by level into sub-lists sharing a value. Field values are read by GetNestedValue through dotted
 * property paths. The static BaseTo methods are plain casts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Garrora.Data;
using Garrora.Search;
using Garrora.Interfaces;

namespace Garrora.ReportClasses
{
    public abstract class ReportSuperObject
    {
        public delegate void ProgressDelegate(string text);
        /// <summary>
        /// Set by subclasses, as in GenericReport's constructor. GetGroupFields hands back this
        /// same list, not a copy.
        /// </summary>
        protected List<string> _GroupFields;

        /// <summary>
        /// The BaseTo casts throw InvalidCastException when the object has another type, and pass
        /// null through as null.
        /// </summary>
        public static object ReportSuperObjectToObject(ReportSuperObject objIn) { return objIn; }
        public static TBase ObjectToBase(TBase objIn) { return objIn; }
        public static TJob BaseToJob(TBase baseIn) { return (TJob)baseIn; }
        public static TQuote BaseToQuote(TBase baseIn) { return (TQuote)baseIn; }
        public static TIncidentItem BaseToIncident(TBase baseIn) { return (TIncidentItem)baseIn; }
        public static TCall BaseToCall(TBase baseIn) { return (TCall)baseIn; }
        public static TProject BaseToProject(TBase baseIn) { return (TProject)baseIn; }
        public static TInvoice BaseToInvoice(TBase baseIn) { return (TInvoice)baseIn; }
        public static TCredit BaseToCredit(TBase baseIn) { return (TCredit)baseIn; }
        public static TCompany BaseToCompany(TBase baseIn) { return (TCompany)baseIn; }

        public List<string> GetGroupFields()
        {
            return _GroupFields;
        }

        /// <summary>
        /// Returns only the keys found in this call. For a group, each child's keys are also
        /// appended to groupsSoFar, so the caller's list grows. A criteria item gives at most one
        /// key, and none when groupsSoFar already contains its Field string.
        /// </summary>
        public static List<string> CalculateGroups(TSearchItem searchItem, List<string> groupsSoFar)
        {
            List<string> groups = new List<string>();

            if (searchItem is TSearchCriteriaItem)
            {
                TSearchCriteriaItem item = (TSearchCriteriaItem)searchItem;

                // An item whose descriptor has a Classification never reaches the Job branch
                // below, even when its alias differs from the classification header alias.
                if (item.UnprocessedFieldDescriptor != null && item.UnprocessedFieldDescriptor.Classification != null)
                {
                    if (item.UnprocessedFieldDescriptor.AliasedTableName == "_JOB_CLASSIFICATION_Classification")  // This is the aliased name for a header table - warning FRAGILE!!!
                    {
                        if (!groupsSoFar.Contains(item.Field))
                        {
                            // A classification with ID 12 gives CLASSIFICATION:12, which
                            // BreakupListsByGroups later strips back to 12.
                            string group = "CLASSIFICATION:" + item.UnprocessedFieldDescriptor.Classification.ID.ToString();

                            groups.Add(group);
                        }
                    }
                }
                else if (item.UnprocessedFieldDescriptor != null && item.UnprocessedFieldDescriptor.AliasedTableName == "Job")  // FRAGILE!!!
                {
                    if (!groupsSoFar.Contains(item.Field))
                    {
                        // FieldName StatusID with DisplayName Status gives
                        // StatusID|StatusID|Status. Only the part before the first | is used for
                        // splitting, so FieldName must be a readable property path on the results.
                        string group = item.UnprocessedFieldDescriptor.FieldName + "|" + item.UnprocessedFieldDescriptor.FieldName + "|" + item.UnprocessedFieldDescriptor.DisplayName;

                        groups.Add(group);
                    }
                }
            }
            else if (searchItem is TSearchCriteriaGroup)
            {
                foreach (TSearchItem si in ((TSearchCriteriaGroup)searchItem).Items)
                {
                    // Recursion handles nested groups at any depth. Appending to groupsSoFar here
                    // lets later siblings see keys found by earlier ones.
                    List<string> childGroups = CalculateGroups(si, groupsSoFar);

                    groups.AddRange(childGroups);
                    groupsSoFar.AddRange(childGroups);
                }
            }

            return groups;
        }

        /// <summary>
        /// Each grouping level replaces every current sub-list with its splits, so once any key
        /// applies, the full list is no longer returned. For example, A(Status Open), B(Closed) and
        /// C(Open) with key Status|Status|Status start as [[A,B,C]] and end as [[A,C],[B]]. With no
        /// keys, the result is [[A,B,C]]. Values appear in first-seen order.
        /// </summary>
        protected static List<List<TBase>> BreakupListsByGroups(List<TBase> results, List<string> groups)
        {
            List<List<TBase>> allGroupsResults = new List<List<TBase>>();

            // Grab the whole lot

            allGroupsResults.Add(results);

            // Build list of fields by which to break up the lists

            List<string> breakupFields = new List<string>();

            foreach (string s in groups)
            {
                string[] bits = s.Split('|');

                breakupFields.Add(bits[0]);
            }

            // Break up the lists

            if (breakupFields.Count > 0)
            {
                foreach (string groupFieldName in breakupFields)
                {
                    // Created once per level and filled from every current sub-list, so it gathers
                    // the splits of all of them.
                    List<List<TBase>> results2 = new List<List<TBase>>();

                    if (groupFieldName.Contains("CLASSIFICATION:"))
                    {
                        string tmpGroupField = groupFieldName.Replace("CLASSIFICATION:", "");

                        // Process all splintered off results for each group

                        foreach (List<TBase> groupResults in allGroupsResults)
                        {
                            // Work out all the possible values for the sorting classification

                            List<string> possibleValues = new List<string>();

                            // The empty value always comes first, so each sub-list yields a
                            // leading group of items with no link under that classification. That
                            // group is empty when every item has such a link.
                            possibleValues.Add("");

                            foreach (TBase baseOut in groupResults)
                            {
                                string csvValue = "";

                                if (baseOut is IHasClassifications)
                                {
                                    // Links under the chosen parent are joined in list order, so
                                    // Red and Blue give Red, Blue. A non-numeric id makes
                                    // Convert.ToInt32 throw FormatException. Objects that are not
                                    // IHasClassifications keep the empty value.
                                    foreach (TClassificationLink link in ((IHasClassifications)baseOut).ClassificationContainer.Classifications.FindAll(o => o.ParentClassification.ID == Convert.ToInt32(tmpGroupField)))
                                    {
                                        if (csvValue == "")
                                        {
                                            csvValue += link.Classification.Description;
                                        }
                                        else
                                        {
                                            csvValue += ", " + link.Classification.Description;
                                        }
                                    }
                                }

                                if (!possibleValues.Contains(csvValue))
                                {
                                    possibleValues.Add(csvValue);
                                }
                            }

                            for (int count = 0; count < possibleValues.Count; count++)
                            {
                                string possibleValue = possibleValues[count];

                                List<TBase> tmpBaseOutList = new List<TBase>();

                                // This second pass recomputes each item's joined value and keeps
                                // the items equal to the current possible value.
                                foreach (TBase baseOut in groupResults)
                                {
                                    string csvValue = "";

                                    if (baseOut is IHasClassifications)
                                    {
                                        foreach (TClassificationLink link in ((IHasClassifications)baseOut).ClassificationContainer.Classifications.FindAll(o => o.ParentClassification.ID == Convert.ToInt32(tmpGroupField)))
                                        {
                                            if (csvValue == "")
                                            {
                                                csvValue += link.Classification.Description;
                                            }
                                            else
                                            {
                                                csvValue += ", " + link.Classification.Description;
                                            }
                                        }
                                    }

                                    if (csvValue == possibleValue)
                                    {
                                        tmpBaseOutList.Add(baseOut);
                                    }
                                }

                                results2.Add(tmpBaseOutList);
                            }

                            // Reassigning the variable does not disturb the enclosing foreach,
                            // which keeps enumerating the list it started with.
                            allGroupsResults = results2;
                        }
                    }
                    else
                    {
                        // Process all splintered off results for each group

                        foreach (List<TBase> groupResults in allGroupsResults)
                        {
                            // Work out all the possible values for the field

                            List<object> possibleValues = new List<object>();

                            foreach (TBase baseOut in groupResults)
                            {
                                object obj = GetNestedValue(baseOut, groupFieldName);

                                // Contains uses Equals, so boxed values such as ints group by
                                // value, reference types without an Equals override group by
                                // identity, and all nulls form one group.
                                if (!possibleValues.Contains(obj))
                                {
                                    possibleValues.Add(obj);
                                }
                            }

                            for (int count = 0; count < possibleValues.Count; count++)
                            {
                                object possibleValue = possibleValues[count];

                                List<TBase> tmpBaseOutList = new List<TBase>();

                                foreach (TBase baseOut in groupResults)
                                {
                                    // A null obj joins only the null group; calling Equals on it
                                    // would throw NullReferenceException.
                                    object obj = GetNestedValue(baseOut, groupFieldName);

                                    // Handle possible nulls

                                    if (obj == null && possibleValue == null)
                                    {
                                        tmpBaseOutList.Add(baseOut);
                                    }
                                    else if (obj != null && possibleValue != null && obj.Equals(possibleValue))
                                    {
                                        tmpBaseOutList.Add(baseOut);
                                    }
                                }

                                results2.Add(tmpBaseOutList);
                            }

                            allGroupsResults = results2;
                        }
                    }
                }
            }

            return allGroupsResults;
        }

        /// <summary>
        /// Splits the path at its first dot and recurses on the rest: Customer.Address.Town reads
        /// Customer, then Address.Town on that value. A null part-way gives null. A name that is
        /// not a public property of the runtime type makes GetProperty return null, and the
        /// GetValue call after it throws.
        /// </summary>
        protected static object GetNestedValue(object obj, string property)
        {
            object value = null;

            Type type = obj.GetType();

            if (!property.Contains("."))
            {
                value = type.GetProperty(property).GetValue(obj, null);
            }
            else
            {
                string tmpProperty = "";
                string tmpRemainder = "";

                bool remainder = false;

                foreach (char c in property)
                {
                    if (c == '.' && !remainder)
                    {
                        remainder = true;
                    }
                    else if (remainder)
                    {
                        tmpRemainder += c.ToString();
                    }
                    else
                    {
                        tmpProperty += c.ToString();
                    }
                }

                object obj2 = type.GetProperty(tmpProperty).GetValue(obj, null);

                if(obj2 != null)
                {
                    value = GetNestedValue(obj2, tmpRemainder);
                }
            }

            return value;
        }
    }
}
