/*
 * Base for objects returned by helper windows. Subclasses decide which record each lookup step
 * reads, then call PopulateDataFromCurrentStep, which copies values from that record by reflection
 * into a LookupResult.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace NorvaRo.HelperWindow.ResultContainers
{
    public abstract class HelperWindowResult
    {
        public bool Cancelled { get; set; }

        public abstract NorvaRo.HelperWindow.Lookup.LookupResult ProcessLookup(LookupProcess p, PropertyMap map, bool processInputParam);

        public abstract Lookup.LookupResult ProcessStep(LookupStep step, PropertyMap map, int index);

        /// <summary>
        /// Looks the property up on the static type T rather than the runtime type, so a property
        /// declared only on a subclass is not found when T is a base type. A null object or an
        /// unknown name gives null.
        /// </summary>
        protected object GetFromObject<T>(T o, string dbProperty)
        {
            if (o == null)
            {
                return null;
            }
            var propInfo = typeof(T).GetProperty(dbProperty);
            if (propInfo != null)
            {
                return propInfo.GetValue(o);
            }

            return null;
        }

        protected void PopulateDataFromCurrentStep(object record, LookupStep CurrentStep, Lookup.LookupResult resultcontainer, bool isPrimary)
        {
            if (record != null)
            {
                object displayNameValue = getValueFromBase(record, CurrentStep.DisplayName);
                object xValue = getValueFromBase(record, "ID");
                // For the primary step, a missing or null ID becomes 0 through Convert.ToInt32,
                // and a null display value becomes "".
                if (isPrimary)
                {
                    resultcontainer.PrimaryStepServerID = Convert.ToInt32(xValue);
                    resultcontainer.PrimaryStepDisplayName = displayNameValue == null ? "" : displayNameValue.ToString();
                }

                foreach (DbPropertyToCertPropertyMapper map in CurrentStep.Map)
                {
                    LookupValue value = new LookupValue();
                    value.PropertyName = map.CertProperty;
                    value.Value = getValueFromBase(record, map.DBProperty);
                    value.Map = map;
                    // Null values are left out, including those from unknown property names and
                    // from getters that throw, so the result may hold fewer entries than the
                    // step's Map.
                    if (value.Value != null)
                    {
                        resultcontainer.Values.Add(value);
                    }
                }
            }
        }

        private object getValueFromBase(object item, string property)
        {
            if (item != null && property != null)
            {
                PropertyInfo propertyInfo = item.GetType().GetProperty(property);

                if (propertyInfo != null)
                {
                    try
                    {
                        return propertyInfo.GetValue(item);
                    }
                    catch
                    {

                    }
                }
            }

            return null;
        }
    }
}
