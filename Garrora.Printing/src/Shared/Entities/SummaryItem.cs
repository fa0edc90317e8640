/*
 * Plain data holder that pairs a group and a property name with a summary value and its type.
 */
using System;

namespace Garrora.Printing.Shared.Entities
{
    public class SummaryItem
    {
        public string Group { get; set; }

        public string SummaryValue { get; set; }

        public string PropertyName { get; set; }
        public Type SummaryType { get; set; }
    }
}
