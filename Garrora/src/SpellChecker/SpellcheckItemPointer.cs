/*
 * Pairs a property name with its descriptor so a schema can read that property's value from an
 * object. ChildProperties asks the descriptor again on every access.
 */
using System.ComponentModel;

namespace Garrora.SpellChecker
{
  public class SpellcheckItemPointer
  {
    public string Description { get; private set; }

    public PropertyDescriptor Property { get; private set; }

    public PropertyDescriptorCollection ChildProperties { get => Property.GetChildProperties(); }

    public SpellcheckItemPointer(string description, PropertyDescriptor descriptor)
    {
      Description = description;
      Property = descriptor;
    }
  }
}
