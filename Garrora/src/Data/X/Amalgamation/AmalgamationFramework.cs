/*
 * Lets one view type read records of several XBase types through a common wrapper. BuildList walks
 * a dictionary of records and calls BuildItem for each value, which wraps the record in a new
 * XAmalgamationItem<V> and sets that wrapper as AmalgamatorItem of a new XABase. Reads then go
 * through GetValue to XBase.GetValue. GetSubObjectProperties reads XAmalgamationDependency
 * attributes on the view type's properties to list which properties of one source type the
 * requested view properties need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace Garrora.Data.X.Amalgamation
{
    public abstract class XAmalgamationItemBase
    {

        public abstract bool IsType(Type t);

        public abstract XBase GetObject();

        public abstract T GetValue<T>(string property);


        /// <summary>
        /// For each requested name that is a public property of U, collects the Dependencies of
        /// every attribute tagged for source type T, in attribute order. Names with no such
        /// property add nothing. Repeats are kept, so two properties that both need "ID" yield it
        /// twice.
        /// </summary>
        internal static List<string> GetSubObjectProperties<T,U>(List<string> requiredProperties)
            where T : XBase, new()
            where U : XABase, new()
        {
            List<string> requiredFields = new List<string>();

            foreach (string property in requiredProperties)
            {
                U tempitem = new U();

                PropertyInfo pi = tempitem.GetType().GetProperty(property);

                if (pi != null)
                {
                    foreach (object o in pi.GetCustomAttributes(true))
                    {
                        if (o is XAmalgamationDependency)
                        {
                            // Attributes for other source types are skipped, which lets one
                            // property carry one attribute per source type under AllowMultiple.
                            if (((XAmalgamationDependency)o).XObjectType == typeof(T))
                            {
                                requiredFields.AddRange(((XAmalgamationDependency)o).Dependencies);
                            }
                        }
                    }
                }
            }

            return requiredFields;
        }

        internal static T BuildItem<T,U,V>(V xbaseitem)
            where T : XABase,new()
            where U : XAmalgamationItem<V>, new()
            where V : XBase, new()
        {
            T newitem = new T();
            U amalgamationitem = new U();

            amalgamationitem.XObject = xbaseitem;
            newitem.AmalgamatorItem = amalgamationitem;

            return newitem;
        }



        /// <summary>
        /// Items follow the dictionary's enumeration order. The int keys are dropped, and each
        /// item's ID comes from its wrapped record instead.
        /// </summary>
        internal static List<T> BuildList<T,U,V>(Dictionary<int, V> inDict)
          where T : XABase, new()
          where U : XAmalgamationItem<V>, new()
          where V : XBase, new()

        {
            List<T> retList = new List<T>();

            foreach (KeyValuePair<int, V> kp in inDict)
            {
                retList.Add(BuildItem<T,U,V>(kp.Value));
            }

            return retList;
        }
    }

    public class XAmalgamationItem<T> : XAmalgamationItemBase
        where T : XBase
    {
        public override U GetValue<U>(string property)
        {
            return XBase.GetValue<T, U>(this.XObject, property);
        }

        public override bool IsType(Type t)
        {
            return t == typeof(T);
        }

        public T XObject { get; internal set; }

        public override XBase GetObject()
        {
            return this.XObject;
        }

        int _ID;

        bool ID_CACHED = false;

        /// <summary>
        /// The first read stores the record's ID, or 0 when XObject is null, and later reads return
        /// that stored value. XObject must therefore be set before ID is first read.
        /// </summary>
        public int ID
        {
            get
            {
                if (!ID_CACHED)
                {
                    _ID = this.XObject == null ? 0 : this.XObject.ID;
                    ID_CACHED = true;
                }
                return _ID;
            }
        }
    }


    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class XAmalgamationDependency : Attribute
    {
        public List<string> Dependencies { get; private set; }

        public Type XObjectType { get; private set; }

        public XAmalgamationDependency(Type type, params string[] dependencies)
        {
            this.XObjectType = type;
            this.Dependencies = dependencies.ToList();
        }
    }
}
