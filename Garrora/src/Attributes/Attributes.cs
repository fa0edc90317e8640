using System;
using Garrora.Utilities;
using System.ComponentModel;
using Garrora.Data;

namespace Garrora.Attributes
{
    /// <summary>
    /// Marks a property for the object tree; Purpose selects which features use it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ObjectTreeAttribute : Attribute
    {
        private GarroraReportOptions.eDisplayFormat _DisplayFormat; 

        /// <summary>
        /// Bit values so purposes combine; the constructors default to all three.
        /// </summary>
        [Flags]
        public enum ePurpose
        {
            Office365Event = 0b0001,
            JobDetailsToInvoice = 0b0010,
            PropertyChangeNotificationsV2 = 0b0100
        }

        public bool IfRootOnly { get; set; }

        public ePurpose Purpose { get; set; }

        public string DisplayName { get; private set; }

        public GarroraReportOptions.eDisplayFormat DisplayFormat
        {
            // A recognised DateTimeFormat wins over any value set directly, and the mapped value
            // is also stored in the field.
            get
            {
                // Because we put the format into the attribute - but we can't have that when setting it in
                // the actual property in the nested reporting object

                if (!String.IsNullOrEmpty(DateTimeFormat))
                {
                    // Only these .NET standard format letters map; any other string returns the
                    // last stored format.
                    switch (DateTimeFormat)
                    {
                        case "g":
                            _DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime;
                            break;

                        case "G":
                            _DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTimeSeconds;
                            break;

                        case "d":
                            _DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly;
                            break;

                        case "t":
                            _DisplayFormat = GarroraReportOptions.eDisplayFormat.TimeOnly;
                            break;

                        case "T":
                            _DisplayFormat = GarroraReportOptions.eDisplayFormat.TimeSpan;
                            break;
                    }
                }

                return _DisplayFormat;
            }
            set
            {
                _DisplayFormat = value;
            }
        }
        #region "Display Format"
        public string DateTimeFormat = string.Empty;
        #endregion

        /// <summary>
        /// CallerMemberName fills displayName with the decorated property's name when the caller
        /// passes none.
        /// </summary>
        public ObjectTreeAttribute([System.Runtime.CompilerServices.CallerMemberName]string displayName = "", string dateTimeFormat = "", ePurpose purpose = ePurpose.Office365Event | ePurpose.JobDetailsToInvoice | ePurpose.PropertyChangeNotificationsV2)
        {
            DisplayName = displayName;
            DateTimeFormat = dateTimeFormat;
            Purpose = purpose;
        }
    }

    /// <summary>
    /// AllowMultiple lets one property carry several contexts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    // This attribute allows you to only display a property when a certain context is enabled.
    public class ObjectTree_PCNContextedAttribute : ObjectTreeAttribute
    {
        public ePCNContext Context { get; set; }

        public ObjectTree_PCNContextedAttribute([System.Runtime.CompilerServices.CallerMemberName]string displayName = "", ePCNContext context = ePCNContext.None, string dateTimeFormat = "", ePurpose purpose = ePurpose.Office365Event | ePurpose.JobDetailsToInvoice | ePurpose.PropertyChangeNotificationsV2)
            : base(displayName, dateTimeFormat, purpose)
        {
            Context = context;
        }
    }

    /// <summary>
    /// Describes a property offered to the PCN alert system. Both names default to the decorated
    /// property's name through CallerMemberName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class PCNPropertyAttribute : Attribute
    {
        public string PropertyName { get; set; }
        public Type PropertyType { get; set; }
        public string DropDownSpec { get; set; }
        public string DisplayName { get; set; }
        public GarroraReportOptions.eDisplayFormat DisplayFormat { get; set; }
        public ePCNContext Context { get; set; }

        /// <summary>
        /// Properties are trigger properties unless set otherwise.
        /// </summary>
        public bool IsTriggerProperty { get; set; } = true;

        public PCNPropertyAttribute(Type type, [System.Runtime.CompilerServices.CallerMemberName]string displayName = "", [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            PropertyName = propertyName;
            PropertyType = type;
            DisplayName = displayName;
        }

        /// <summary>
        /// Chains to the basic constructor, then sets the display format.
        /// </summary>
        public PCNPropertyAttribute(Type type, GarroraReportOptions.eDisplayFormat displayFormat, [System.Runtime.CompilerServices.CallerMemberName]string displayName = "", [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "") : this(type, displayName, propertyName)
        {
            DisplayFormat = displayFormat;
        }
    }


    /// <summary>
    /// Specifying an end base type will tell the PCN alert system to use the id of the end base type in an 
    /// alert. For example you may have a tag that is attached to a TEquipment record, but actually you are talking
    /// about a job detail. You would the end base type to the TJob Class and PCN would then set the alert up using
    /// the TJob primary key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class PCNPropertyValueAttribute : Attribute
    {
        public Type EndBaseType { get; set; }

        /// <summary>
        /// The field to populate in a trigger, generally this would be the primary key to the record that you are going to use in the EndBaseType
        /// </summary>
        public string FieldToFill { get; set; }

        public PCNPropertyValueAttribute()
        {
                    
        }
    }

    /// <summary>
    /// Applied to enum fields; the description passes to DescriptionAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class PCNEnumAttribute : DescriptionAttribute
    {
        public Type BaseType { get; set; }
        public ePCNContext PCNContext { get; set; }
        public Type SubType { get; set; }

        public PCNEnumAttribute(Type baseType, string description, ePCNContext context = ePCNContext.None) : base (description)
        {
            BaseType = baseType;
            PCNContext = context;
        }
    }

    /// <summary>
    /// Has no AttributeUsage of its own, so it takes the base attribute's Property, inherited,
    /// multiple settings.
    /// </summary>
    public class PCNCalculatedProperty : PCNPropertyAttribute
    {
        /// <summary>
        /// This stops us re querying for a value that we might already have got for an alert - such as the Service Contract Value on a Job Item - we need
        /// the service contract type to work out if an item is hourly or a call out - this is then populated into the actual alert property : TJobItem.RemainingServiceContractValue
        /// and can be used in alerts
        /// </summary>
        public object ForcedPreloadedValue { get; set; }

        public PCNCalculatedProperty(Type type, GarroraReportOptions.eDisplayFormat displayFormat, [System.Runtime.CompilerServices.CallerMemberName]string displayName = "", [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "") : base(type, displayFormat, displayName, propertyName)
        {

        }
    }
    
    /// <summary>
    /// Names another type and property from which the value is looked up.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class PCNLookUpValueAttribute : Attribute
    {
        public Type ValueLookUpPropertyType { get; set; }
        public string ValueLookUpPropertyName { get; set; }

        public PCNLookUpValueAttribute()
        {
            
        }

        public PCNLookUpValueAttribute(Type type, string propertyName)
        {
            ValueLookUpPropertyType = type;
            ValueLookUpPropertyName = propertyName;
        }
    }


    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class PCNRecipientContactTypeAttribute : AttributeWithDisplayName
    {
        public bool IsCompanyWide { get; private set; }

        /// <summary>
        /// The description becomes the display name.
        /// </summary>
        public PCNRecipientContactTypeAttribute(string description, bool isCompanyWide = false)
        {
            IsCompanyWide = isCompanyWide;
            DisplayName = description;
        }
    }



    /// <summary>
    /// Has no AttributeUsage, so it can be put on any target.
    /// </summary>
    public class RemoteWidgetLinkAttribute : Attribute
    {
        public string LinkHref { get; set; }
        public string IndexLookupProperty { get; set; }

        public RemoteWidgetLinkAttribute(string href, string lookupProperty)
        {
            IndexLookupProperty = lookupProperty;
            LinkHref = href;
        }
    }


    /// <summary>
    /// Applied to fields, such as enum members, to mark UI hiding.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ShouldBeHiddenAttribute : Attribute
    {
        public bool HiddenInUi { get; set; }

        public ShouldBeHiddenAttribute(bool isHiddenInUi)
        {
            HiddenInUi = isHiddenInUi;
        }
    }
}
