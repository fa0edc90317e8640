/*
 * Abstract attribute for properties that carries mapping metadata: a field name, an optional
 * foreign-key specification, a dependency target, precaching details and permitted database types.
 * Each derived attribute calls the one protected constructor with a fixed kind and fills only the
 * slots it needs. It passes empty strings or null for the rest. PropertyDependencySort turns the
 * concrete type and dependency target into a numeric rank.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Data.X
{
  [AttributeUsage(AttributeTargets.Property)]
  public abstract class XAttribute : Attribute
  {
    /// <summary>
    /// Kind tag fixed by each subclass through the constructor. It is protected, so only derived
    /// attributes can read it.
    /// </summary>
    protected enum eXAttributeType { Field, PropertyDependency, ForeignKey, PrecachedProperty, PrecachedList, LimitDatabaseTypes }



    public XAttribute.XForeignKeySpec ForeignKeySpec { get; private set; }
    public string FieldName { get; private set; }
    public string PrecachedIDPropertyName { get; private set; }
    public string DependedOnObjectName { get; private set; }
    protected XAttribute.eXAttributeType AttributeType { get; private set; }

    public eXPrecachedSpecialType PrecachedSpecialType { get; private set; }

    public List<string> RequiredPropertiesOfObject { get; private set; }
    public List<Core.eDatabaseType> DatabaseTypes { get; private set; }
    public string ForeignTable { get; private set; }



    /// <summary>
    /// Rank derived from the concrete type and dependency target. A database-type limit gives 0, a
    /// dependency on "this" gives 1 and anything else gives 2. For example, an XField passes an
    /// empty dependency target, so it ranks 2.
    /// </summary>
    public int PropertyDependencySort
    {
      get
      {
        // The type test runs first, so a limit attribute ranks 0 whatever its dependency target
        // holds.
        if (this is XLimitDatabaseTypes)
        {
          return 0;
        }
        else if (this.DependedOnObjectName == "this")
        {
          return 1;
        }
        else
        {
          return 2;
        }
      }

    }

    protected XAttribute(string fieldName, XAttribute.XForeignKeySpec foreignKeySpec, XAttribute.eXAttributeType attribType, string dependedOnObjectName, List<string> requiredPropertiesOfObject, string precachedIDPropertyName, Core.eDatabaseType[] databaseTypes, eXPrecachedSpecialType precachedSpecialType = eXPrecachedSpecialType.NONE, string foreignTable = "")
    {
      this.AttributeType = attribType;
      this.ForeignKeySpec = foreignKeySpec;
      this.FieldName = fieldName;
      this.DependedOnObjectName = dependedOnObjectName;
      this.RequiredPropertiesOfObject = requiredPropertiesOfObject;
      this.PrecachedIDPropertyName = precachedIDPropertyName;
      this.PrecachedSpecialType = precachedSpecialType;
      this.ForeignTable = foreignTable;
      // With a null array, DatabaseTypes stays null rather than becoming an empty list. Otherwise
      // it gets a list built from the array.
      if (databaseTypes != null)
      {
        this.DatabaseTypes = databaseTypes.ToList();
      }
    }

    #region " ######################################## CLASSES ########################################"

    /// <summary>
    /// Holds the foreign table, the key name on each side, the read option, the join type and extra
    /// select text for a sub-select, all fixed at construction.
    /// </summary>
    public class XForeignKeySpec
    {
      public string ForeignTable { get; private set; }
      public string ForeignTablePath { get; private set; }
      public string KeyForeignTable { get; private set; }
      public string KeyThisTable { get; private set; }
      public eXReadOption ReadOption { get; private set; }
      public eXJoinType JoinType { get; private set; }
      public string ExtraSelectForSubSelect { get; private set; }

      public XForeignKeySpec(string foreignTable, string keyForeignTable, string keyThisTable, eXReadOption readOption, eXJoinType joinType, string extraSelectForSubSelect)
      {
        this.ForeignTable = foreignTable;
        this.KeyForeignTable = keyForeignTable;
        this.KeyThisTable = keyThisTable;
        this.ReadOption = readOption;
        this.JoinType = joinType;
        this.ExtraSelectForSubSelect = extraSelectForSubSelect;
      }
    }

    #endregion
  }
}
