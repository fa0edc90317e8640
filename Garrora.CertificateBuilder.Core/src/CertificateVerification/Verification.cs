/*
 * Describes per-property validation rules for a certificate. A Verification holds a list of
 * VerificationItems, each tying a property name to one rule object created from a rule type at run
 * time. Rules derive from VerificationRuleBase and answer Complies for a given GarroraProperty: a
 * range rule parses the value as a float and checks inclusive bounds, and a required rule only
 * checks for null. VerificationItem also exposes the rule's class name and a display string, while
 * the resolved Property and Display are kept out of XML and JSON output.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Serialisation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Garrora.CertificateBuilder.Core.CertificateVerification
{
    public class Verification
    {
        /// <summary>
        /// One entry per CreateRule call; nothing stops the same property name from appearing more
        /// than once.
        /// </summary>
        public List<VerificationItem> Items { get; set; }

        public Verification()
        {
            Items = new List<VerificationItem>();
        }


        /// <summary>
        /// ruleType must be a concrete subclass of VerificationRuleBase with a public parameterless
        /// constructor: Activator.CreateInstance throws on abstract types or ones without that
        /// constructor, and the cast throws for any unrelated type.
        /// </summary>
        public void CreateRule(string PropertyName, Type ruleType)
        {
            VerificationItem item = new VerificationItem()
            {
                PropertyName = PropertyName
            };

            item.Rule = (VerificationRuleBase)Activator.CreateInstance(ruleType);
            Items.Add(item);
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter)), Newtonsoft.Json.JsonConverter(typeof(CertificateVerificationConverter))]
    public class VerificationItem
    {
        public string PropertyName { get; set; }
        public VerificationRuleBase Rule { get; set; }

        public string RuleType
        {
            get
            {
                // Gives the rule's class name, such as "RangeVerificationRule", or null while no
                // rule is set.
                return Rule?.GetType().Name;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [XmlIgnore]
        public GarroraProperty Property { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        [XmlIgnore]
        public string Display
        {
            get
            {
                if(Rule != null)
                    return $"{PropertyName} [{Rule.ToString()}]";
                else
                    return $"{PropertyName} [Rule not set]";
            }
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class RangeVerificationRule : VerificationRuleBase
    {
        public float RangeMin { get; set; }
        public float RangeMax { get; set; }

        public RangeVerificationRule()
        {
        }

        public RangeVerificationRule(float min, float max)
        {
            RangeMin = min;
            RangeMax = max;
        }

        public override bool Complies(VerificationItem item, GarroraProperty property)
        {
            float f = 0;
            // A null value turns into a null string, which float.TryParse rejects, so a missing
            // value fails the rule. Parsing follows the current culture's number format.
            if (float.TryParse(property.getValue()?.ToString(), out f))
            {
                // Both bounds are inclusive: with RangeMin 0 and RangeMax 10, "10" complies and
                // "10.5" does not.
                if (f >= RangeMin && f <= RangeMax)
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            return $"Range {RangeMin} to {RangeMax}";
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class RequiredVerificationRule : VerificationRuleBase
    {
        public override bool Complies(VerificationItem item, GarroraProperty property)
        {
            // Only null counts as missing, so an empty string or a zero still complies.
            if (property.getValue() != null)
                return true;

            return false;
        }

        public override string ToString()
        {
            return $"Required Field";
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Newtonsoft.Json.JsonConverter(typeof(RuleConverter))]
    public abstract class VerificationRuleBase
    {
        /// <summary>
        /// Returns true when the property's current value satisfies the rule; the item is passed in
        /// alongside the property.
        /// </summary>
        public abstract bool Complies(VerificationItem item, GarroraProperty property);

    }
}
