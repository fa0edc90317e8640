/*
 * Bridges enums and classification entries: it lists an enum type's values, and resolves one value
 * to the child of a named classification whose description equals the value's name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Data
{
    public static class EnumToClassification
    {
        public static IEnumerable<T> GetEnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
        public static TClassification GetClassificationFromEnum<T>(this T enumToFind, string internalClassificaitonName)
        {
            var foundMatch = TClassification
                .GetChildList(internalClassificaitonName).Find(
                    c => c.Description.Equals(enumToFind.ToString(), StringComparison.InvariantCultureIgnoreCase));

            // Without a match the first child is used, or default when the list is empty.
            if (foundMatch == null) foundMatch = TClassification.GetChildList(internalClassificaitonName).FirstOrDefault();
            return foundMatch;
        }
    }
}
