/*
 * Property attribute that records a classification table name and an optional display prefix,
 * empty by default. It derives straight from Attribute, not from XAttribute.
 */
using System;

namespace Garrora.Data.X
{
  [AttributeUsage(AttributeTargets.Property)]
  public class XFoxyClassificationContainer : Attribute
  {
    public string DisplayPrefix { get; private set; }
    public eClassificationTableName ClassificationTableName { get; private set; }

    public XFoxyClassificationContainer(eClassificationTableName classificationTableName, string displayPrefix = "")
    {
      this.ClassificationTableName = classificationTableName;
      this.DisplayPrefix = displayPrefix;
    }
  }
}
