/*
 * Exposes classification values held in container properties as extra read-only properties of T
 * for System.ComponentModel consumers. The provider wraps T's existing descriptor in
 * XClassificationTypeDescriptor. While TConst.GARRORA4_INIT_RUN is set, its GetProperties appends
 * five descriptors for each classification of each container property, named
 * "container.classification.valueKind", one per value type. Each descriptor's GetValue splits its
 * name back into those three parts, reaches the container through a cached getter, finds the
 * classification's values object through the connection's cache and reads the chosen value.
 * GetClassificationFieldName builds a name of the same three-part shape from a classification's
 * type and format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X {
    internal class XClassificationTypeDescriptionProvider<T> : TypeDescriptionProvider where T : IXClassificationTypeDescriptor
    {
        /// <summary>
        /// Descriptor source captured once at construction; GetTypeDescriptor delegates to it
        /// rather than looking up the provider again.
        /// </summary>
        private TypeDescriptionProvider _baseProvider;

        public XClassificationTypeDescriptionProvider()
        {
            _baseProvider = TypeDescriptor.GetProvider(typeof(T));
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            // The instance is not passed on, so every object of the type is given the same set of
            // properties.
            return new XClassificationTypeDescriptor<T>(_baseProvider.GetTypeDescriptor(objectType));
        }
    }

    public class XClassificationTypeDescriptorBase : CustomTypeDescriptor
    {
        public XClassificationTypeDescriptorBase(ICustomTypeDescriptor parent) : base(parent)  { }
        /// <summary>
        /// Picks which of the five value properties fits classification c. Free and FreeMulti
        /// classifications map by FreeType: Number gives ValueInteger for WholeNumber and
        /// ValueDecimal for Decimal or any other format, DateTime gives ValueDateTime and YesNo
        /// gives ValueBoolean. All other cases keep ValuesString.
        /// </summary>
        public static string GetClassificationFieldName(TClassification c, string classificationContainerPropertyName)
        {
            var returnValue = "";

            // Default to string comparison as this now needs to return the list of strings for multi-select
            // and string is the most appropriate.
            returnValue = $"{classificationContainerPropertyName}.{ClassificationUtils.EncodeClassification(c.ID)}.ValuesString";

            // Example: a Free classification with FreeType Number, WholeNumber format and
            // container name "C" yields "C.{encoded ID}.ValueInteger".
            if (c != null && (c.ClassificationType == eClassificationType.Free || c.ClassificationType == eClassificationType.FreeMulti) && c.FreeType == eClassificationFreeType.Number)
            {
                switch (c.FreeNumericFormat)
                {
                    case eClassificationFreeNumberFormat.WholeNumber:
                        returnValue = $"{classificationContainerPropertyName}.{ClassificationUtils.EncodeClassification(c.ID)}.ValueInteger";
                        break;
                    case eClassificationFreeNumberFormat.Decimal:
                        returnValue = $"{classificationContainerPropertyName}.{ClassificationUtils.EncodeClassification(c.ID)}.ValueDecimal";
                        break;
                    default:
                        returnValue = $"{classificationContainerPropertyName}.{ClassificationUtils.EncodeClassification(c.ID)}.ValueDecimal";
                        break;
                }
            }
            // The three FreeType checks test different values, so at most one of them replaces the
            // default.
            if (c != null && (c.ClassificationType == eClassificationType.Free || c.ClassificationType == eClassificationType.FreeMulti) && c.FreeType == eClassificationFreeType.DateTime)
            {
                returnValue = $"{classificationContainerPropertyName}.{ClassificationUtils.EncodeClassification(c.ID)}.ValueDateTime";
            }
            if (c != null && (c.ClassificationType == eClassificationType.Free || c.ClassificationType == eClassificationType.FreeMulti) && c.FreeType == eClassificationFreeType.YesNo)
            {
                returnValue = $"{classificationContainerPropertyName}.{ClassificationUtils.EncodeClassification(c.ID)}.ValueBoolean";
            }
            return returnValue;
        }
    }

    public class XClassificationTypeDescriptor<T> : XClassificationTypeDescriptorBase where T : IXClassificationTypeDescriptor
    {
        /// <summary>
        /// Static, so it is filled by the first GetProperties call for each T and then shared by
        /// all later calls and descriptor instances of that T.
        /// </summary>
        public static PropertyDescriptorCollection baseProps = null;
        public XClassificationTypeDescriptor(ICustomTypeDescriptor parent) : base(parent) { }

        public override PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(new Attribute[0]);
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            if (baseProps == null)
                baseProps = base.GetProperties(attributes);

            List<PropertyDescriptor> items = new List<PropertyDescriptor>();

            // Classification descriptors are added only while this flag is set; otherwise the
            // result holds just the base properties.
            if (TConst.GARRORA4_INIT_RUN)
            {
                var pis = typeof(T).GetProperties();
                foreach (var pi in pis)
                {
                    // Only properties of T marked with XFoxyClassificationContainer contribute,
                    // and the attribute names the table whose classifications are listed.
                    var attr = pi.GetCustomAttributes(typeof(XFoxyClassificationContainer), false);
                    if (attr.Length > 0)
                    {
                        var tableName = ((XFoxyClassificationContainer)attr[0]).ClassificationTableName;

                        foreach (PropertyDescriptor classification in TContext.Current.ConnectionSpecificData.ClassificationPropertyDescriptorCache.GetPropertyDescriptorCollection(tableName))
                        {
                            // Five descriptors per classification, one per value type, all sharing
                            // the container and classification parts of the name; e.g. a container
                            // property with three classifications adds fifteen.
                            items.Add(new XBaseClassificationPropertyDescriptor<T, string>($"{pi.Name}.{classification.Name}.ValuesString", attributes));
                            items.Add(new XBaseClassificationPropertyDescriptor<T, int?>($"{pi.Name}.{classification.Name}.ValueInteger", attributes));
                            items.Add(new XBaseClassificationPropertyDescriptor<T, decimal?>($"{pi.Name}.{classification.Name}.ValueDecimal", attributes));
                            items.Add(new XBaseClassificationPropertyDescriptor<T, DateTime?>($"{pi.Name}.{classification.Name}.ValueDateTime", attributes));
                            items.Add(new XBaseClassificationPropertyDescriptor<T, bool?>($"{pi.Name}.{classification.Name}.ValueBoolean", attributes));
                        }
                    }
                }
            }

            // Base properties are placed after the classification ones.
            foreach (var item in baseProps)
                items.Add(item as PropertyDescriptor);

            return new PropertyDescriptorCollection(items.ToArray());
        }
    }

    internal class XBaseClassificationPropertyDescriptor<T, U> : PropertyDescriptor where T : IXClassificationTypeDescriptor
    {
        public XBaseClassificationPropertyDescriptor(MemberDescriptor md) : base(md) { }
        public XBaseClassificationPropertyDescriptor(MemberDescriptor md, Attribute[] attrs) : base(md, attrs) { }
        public XBaseClassificationPropertyDescriptor(string name, Attribute[] attrs) : base(name, attrs) { }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return typeof(T); }
        }

        /// <summary>
        /// Getter caches keyed by property name. Being static in a generic class, each closed T, U
        /// pair has its own two dictionaries, and each is locked on every access.
        /// </summary>
        static Dictionary<string, Func<T, TClassificationContainer>> containerFuncCache = new Dictionary<string, Func<T, TClassificationContainer>>();
        static Dictionary<string, Func<TClassificationContainer.TClassificationValues, U>> valueFuncCache = new Dictionary<string, Func<TClassificationContainer.TClassificationValues, U>>();

        public override object GetValue(object component)
        {
            U returnValue = default(U);

            // Expects exactly three dot-separated parts, e.g. "Box.K.ValueDecimal" gives container
            // property "Box", classification key "K" and value property "ValueDecimal"; any other
            // count returns default(U).
            var components = this.Name.Split(new char[] { '.' });
            if (components.Length == 3)
            {
                var containerPropertyName = components[0];
                Func<T, TClassificationContainer> tclassificationContainerGetFunc = null;

                lock (containerFuncCache)
                {
                    if (containerFuncCache.ContainsKey(containerPropertyName))
                        tclassificationContainerGetFunc = containerFuncCache[containerPropertyName];
                    else
                    {
                        var propertyInfo = component.GetType().GetProperty(containerPropertyName);
                        // If the component has no such property nothing is cached and the result
                        // is default(U).
                        if (propertyInfo != null)
                        {
                            // Passing a null target to CreateDelegate binds the instance getter as
                            // an open delegate, so the cached Func takes the component as its
                            // argument and is reused for every instance.
                            var propertyGetMethod = propertyInfo.GetGetMethod();
                            tclassificationContainerGetFunc =
                                (Func<T, TClassificationContainer>)Delegate.CreateDelegate(
                                    typeof(Func<T, TClassificationContainer>), null, propertyGetMethod);

                            containerFuncCache.Add(containerPropertyName, tclassificationContainerGetFunc);
                        }
                    }
                }

                var values = components[2];

                Func<TClassificationContainer.TClassificationValues, U> valuesGetFunc = null;

                lock (valueFuncCache)
                {
                    if (valueFuncCache.ContainsKey(values))
                        valuesGetFunc = valueFuncCache[values];
                    else
                    {
                        // The last name part must be a public property of TClassificationValues
                        // whose type is U for the delegate to be created.
                        var propertyInfo = typeof(TClassificationContainer.TClassificationValues).GetProperty(values);
                        if (propertyInfo != null)
                        {
                            var propertyGetMethod = propertyInfo.GetGetMethod();
                            valuesGetFunc =
                                (Func<TClassificationContainer.TClassificationValues, U>)Delegate.CreateDelegate(
                                    typeof(Func<TClassificationContainer.TClassificationValues, U>), null, propertyGetMethod);
                            valueFuncCache.Add(values, valuesGetFunc);
                        }
                    }
                }

                if (tclassificationContainerGetFunc != null && valuesGetFunc != null)
                {
                    // The cast requires the component to be a T.
                    var container = tclassificationContainerGetFunc((T)component);
                    if (container != null)
                    {
                        PropertyDescriptor valuesProperty = null;
                        // Without the connection's cache, or when it has no entry for this table
                        // and classification, the result stays default(U).
                        if (TContext.Current.ConnectionSpecificData.ClassificationPropertyDescriptorCache != null)
                            valuesProperty = TContext.Current.ConnectionSpecificData.ClassificationPropertyDescriptorCache.GetPropertyDescriptor(container.TableName,components[1]);

                        if (valuesProperty != null)
                        {
                            // The looked-up descriptor reads the classification's values object
                            // off the container, and the cached value getter then picks the single
                            // field.
                            var valuesContainer = (TClassificationContainer.TClassificationValues)valuesProperty.GetValue(container);
                            if (valuesContainer != null)
                            {
                                returnValue = valuesGetFunc(valuesContainer);
                            }
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Read-only: SetValue and ResetValue below do nothing, and the value is never reset or
        /// serialized.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override Type PropertyType
        {
            get { return typeof(U); }
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }

}
