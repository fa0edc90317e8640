/*
 * Pairs a value fixed at construction with a replaceable new value, so a change can be compared
 * against the original.
 */
using Garrora.Data.X;
using Garrora.Data;

namespace Garrora
{
  public class TPropertyValueContainer
  {
    public readonly object OldValue;
    public object NewValue { get; set; }

    public TPropertyValueContainer(object oldValue, object newValue)
    {
      OldValue = oldValue;
      NewValue = newValue;
    }
  }
}
