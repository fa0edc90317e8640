/*
 * Resolves a dotted property path such as "Items[2].Name" against an object by reflection, one
 * segment per level, and returns null as soon as a step cannot be taken. A segment may carry one
 * bracketed index into a list-like value. A "C__<number>" segment on a list of classification
 * links returns the matching link's UserValue directly. PrintDataBinder applies the same lookup to
 * its own binding object.
 */
using System;
using System.Linq;
using Garrora.Printing.Binding;
using System.Reflection;
using Garrora.Data;
using Garrora.Printing;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Entities;


namespace Garrora.Print.Binders
{
    public class PrintDataBinder : TemplateBinder
    {

        public PrintDataBinder(object bindingObject)
            : base(bindingObject)
        {
        }

        public override object GetValue(String propertyname)
        {
            return PrintDataBinder.GetPropertyValue(propertyname, BindingObject);
        }

        /// <summary>
        /// A null path or null object gives null. Each segment replaces propValue with its value,
        /// so the result is whatever the last segment yields, of any type.
        /// </summary>
        public static object GetPropertyValue(string PropertyName, object obj)
        {
            PropertyInfo prop = null;
            object propValue = obj;
            if (PropertyName == null)
            {
                return null;
            }
            if (propValue == null)
            {
                return null;
            }
            foreach (string name in PropertyName.Split('.'))
            {

                string cleanName = name;
                if (propValue == null)
                    return null;
                int? itemIndex = null;
                // Only a segment with exactly one bracket pair is treated as indexed, and its
                // digits are joined. "Items[2]" gives index 2 and name "Items". "Items[-1]" gives
                // index 1, but "[1]" is not there to strip, so no property "Items[-1]" is found
                // and the walk returns null.
                if (cleanName.Contains("[") && cleanName.Contains("]"))
                {
                    MatchCollection matchs = Regex.Matches(cleanName, "\\[(.*?)\\]");
                    if (matchs.Count == 1)
                    {

                        string itemIndexString = "";
                        for (int i = 0; i < matchs[0].Value.Length; i++)
                        {
                            if (char.IsDigit(matchs[0].Value[i]))
                                itemIndexString += matchs[0].Value[i];
                        }

                        int value;
                        if (int.TryParse(itemIndexString, out value))
                        {
                            itemIndex = value;
                        }
                        cleanName = cleanName.Replace(String.Format("[{0}]", value), "");
                    }
                }


                // With "C__12" on a List<TClassificationLink>, the first link whose
                // ParentClassification.ID is 12 ends the walk with its UserValue, even if segments
                // follow; without a match the segment is looked up as an ordinary property.
                if (cleanName.StartsWith("C__"))
                {
                    List<TClassificationLink> links = propValue as List<TClassificationLink>;
                    if (links != null)
                    {
                        var scrapC = cleanName.Replace("C__", "");
                        int classificationID = -1;
                        if (int.TryParse(scrapC, out classificationID))
                        {
                            var link = links.Find(o => o.ParentClassification.ID == classificationID);
                            if (link != null)
                                return link.UserValue;
                        }
                    }
                }

                prop = propValue.GetType().GetProperty(cleanName);
                if (prop == null)
                    return null;

                if (!itemIndex.HasValue)
                {
                    // If the getter throws, a message goes to the console and propValue stays the
                    // containing object for the next segment.
                    try
                    {
                        propValue = prop.GetValue(propValue, null);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("ERROR Getting property value");
                    }
                }
                else
                {
                    propValue = prop.GetValue(propValue, null);
                    // The indexed value must carry DefaultMemberAttribute (List<T> does) and must
                    // be non-null; otherwise the walk ends with null.
                    if (propValue == null)
                        return null;
                    object[] defAttributes = propValue.GetType().GetCustomAttributes(typeof(DefaultMemberAttribute), true);
                    if (defAttributes.Length == 0)
                        return null;
                    String defAttribue = ((DefaultMemberAttribute)defAttributes[0]).MemberName;
                    PropertyInfo indexer = propValue.GetType().GetProperty(defAttribue);
                    PropertyInfo property3 = propValue.GetType().GetProperty("Count");
                    // The index is used only when the value has a Count above it: for "Items[2]",
                    // a Count of 3 returns the third element and a Count of 2 returns null.
                    if (property3 != null)
                    {
                        int? num2 = property3.GetValue(propValue) as int?;
                        if (num2.HasValue && (itemIndex.Value < num2.Value))
                        {
                            propValue = indexer.GetValue(propValue, new object[] { itemIndex.Value });
                        }
                        else
                            return null;
                    }
                    else return null;
                }



            }
            return propValue;

        }
    }
}
