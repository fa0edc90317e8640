/*
 * Maps contact JSON onto classes for Newtonsoft.Json. Contacts holds a list of Contact plus three
 * hyphen-keyed fields. Each Contact keeps its raw deserialized members and adds read-only
 * accessors that unwrap the single-value property classes into plain strings, giving "" when a
 * wrapper is absent. Most wrappers implement IHasPropertyValue and many carry a
 * PropertyNameAttribute label. UpdateProperties and UpdateProperty build outgoing property/value
 * pairs, and JsonProperties and Property mirror the shape of Company.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.HubSpot
{
    /// <summary>
    /// Top-level object of a contact list response; members are matched to JSON keys by name unless
    /// a JsonProperty attribute gives another key.
    /// </summary>
    public class Contacts
    {
        public List<Contact> contacts { get; set; }
        /// <summary>
        /// The JSON keys contain hyphens, which are not legal in C# identifiers, so JsonProperty
        /// maps "has-more", "vid-offset" and "time-offset" onto underscore-named members.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("has-more")]
        public Boolean has_more { get; set; }
        [Newtonsoft.Json.JsonProperty("vid-offset")]
        public int vid_offset { get; set; }
        [Newtonsoft.Json.JsonProperty("time-offset")]
        public long time_offset { get; set; }
    }

    /// <summary>
    /// One contact record. The string accessors below read through properties and form_submissions,
    /// so a Contact built by hand needs those set before any accessor is used.
    /// </summary>
    public class Contact
    {
        public Contact()
        {

            // Creating the container here means a freshly built or deserialized Contact already
            // has one with all three flags false, even when the JSON has no matching key.
            container = new HubspotContactContainer();

        }
        /// <summary>
        /// Milliseconds since the 1970 epoch, as dateAdded reads it.
        /// </summary>
        public long addedAt { get; set; }

        /// <summary>
        /// Numeric contact id; id below returns this same value.
        /// </summary>
        public int vid { get; set; }
        public ContactProperties properties { get; set; }

        [Newtonsoft.Json.JsonProperty("form-submissions")]
        public List<FormSubmission> form_submissions { get; set; }

        [Newtonsoft.Json.JsonProperty("identity-profiles")]
        public List<IdentityProfile> identity_profiles { get; set; }

        public ContactOverview overview { get; set; }
        public DateTime dateAdded
        {
            get
            {
                // Adds addedAt as milliseconds to midnight of the 1970 epoch with no time-zone
                // conversion, so the result has DateTimeKind.Unspecified; for example, 86400000
                // gives midnight of the following day.
                return new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(double.Parse(this.addedAt.ToString()));
            }
        }
        /// <summary>
        /// Requires properties to be non-null. A missing lastname wrapper yields "", but a present
        /// wrapper whose value is null still yields null. The accessors after this one follow the
        /// same rule for their own wrappers.
        /// </summary>
        public String lastname
        {
            get
            {
                if (properties.lastname != null)
                    return properties.lastname.value;
                else
                    return "";
            }
        }

        public String firstname
        {
            get
            {
                if (properties.firstname != null)
                    return properties.firstname.value;
                else
                    return "";
            }
        }
        public String company
        {
            get
            {
                if (properties.company != null)
                    return properties.company.value;
                else
                    return "";
            }
        }
        public String industry
        {
            get
            {
                if (properties.industry != null)
                    return properties.industry.value;
                else
                    return "";
            }
        }

        /// <summary>
        /// Reads properties.phone, so the accessor name and the JSON key differ.
        /// </summary>
        public String phonenumber
        {
            get
            {
                if (properties.phone != null)
                    return properties.phone.value;
                else
                    return "";
            }
        }

        /// <summary>
        /// Unwraps the GarroraCompanyID wrapper, which, unlike most wrappers here, does not
        /// implement IHasPropertyValue.
        /// </summary>
        public String clikcompanyid
        {
            get
            {
                if (properties.clikcompanyid != null)
                    return properties.clikcompanyid.value;
                else
                    return "";
            }
        }

        public String clikcontactid
        {
            get
            {
                if (properties.clikcontactid != null)
                    return properties.clikcontactid.value;
                else
                    return "";
            }
        }

        public String email
        {
            get
            {
                if (properties.email != null)
                    return properties.email.value;
                else
                    return "";
            }
        }
        /// <summary>
        /// Takes the title of the first form submission only. form_submissions must be non-null. An
        /// empty list or a null title gives "". For example, submissions titled "A" then "B" yield
        /// "A".
        /// </summary>
        public String title
        {
            get
            {
                if (form_submissions.Count > 0)
                    if (form_submissions.ElementAt(0).title != null)
                        return form_submissions.ElementAt(0).title;
                    else
                        return "";
                else
                    return "";

            }
        }
        /// <summary>
        /// Read-only alias for vid, so it changes whenever vid is set.
        /// </summary>
        public int id { get { return vid; } }
        /// <summary>
        /// Settable flag holder that never appears in the accessors; the constructor gives it a
        /// default instance.
        /// </summary>
        public HubspotContactContainer container { get; set; }

    }

    /// <summary>
    /// One entry of the "form-submissions" array; hyphenated keys are mapped with JsonProperty.
    /// timestamp is numeric while first_visit_timestamp is kept as a string.
    /// </summary>
    public class FormSubmission
    {
        [Newtonsoft.Json.JsonProperty("conversion-id")]
        public String conversion_id { get; set; }

        public long timestamp { get; set; }

        [Newtonsoft.Json.JsonProperty("form-id")]
        public String form_id { get; set; }

        [Newtonsoft.Json.JsonProperty("portal-id")]
        public int portal_id { get; set; }

        [Newtonsoft.Json.JsonProperty("page-url")]
        public String page_url { get; set; }

        [Newtonsoft.Json.JsonProperty("page-title")]
        public String page_title { get; set; }

        [Newtonsoft.Json.JsonProperty("page-id")]
        public String page_id { get; set; }
        public String title { get; set; }

        [Newtonsoft.Json.JsonProperty("first-visit-url")]
        public String first_visit_url { get; set; }

        [Newtonsoft.Json.JsonProperty("first-visit-timestamp")]
        public String first_visit_timestamp { get; set; }

    }

    /// <summary>
    /// Flat snapshot of contact fields as plain strings. Its id is a string, unlike Contact.id,
    /// which is an int, so copying between them needs a conversion.
    /// </summary>
    public class ContactOverview
    {

        public string lastname { get; set; }
        public string firstname { get; set; }
        public string website { get; set; }
        public string company { get; set; }
        public string industry { get; set; }
        public String id { get; set; }
        public DateTime dateAdded { get; set; }
    }


    /// <summary>
    /// Single-value wrapper for the lastname key; PropertyNameAttribute attaches the label "Last
    /// Name" to the type.
    /// </summary>
    [Garrora.HubSpot.PropertyNameAttribute(("Last Name"))]
    public class Lastname : IHasPropertyValue
    {
        public string value { get; set; }
    }
    [Garrora.HubSpot.PropertyNameAttribute(("Industry"))]
    public class Industry : IHasPropertyValue
    {
        public string value { get; set; }
    }
    [Garrora.HubSpot.PropertyNameAttribute(("Firstname"))]
    public class Firstname : IHasPropertyValue
    {
        public string value { get; set; }
    }
    [Garrora.HubSpot.PropertyNameAttribute(("Website"))]
    public class Website : IHasPropertyValue
    {
        public string value { get; set; }
    }
    /// <summary>
    /// Company already names a class in this namespace, so this wrapper takes a different type
    /// name; the JSON key stays "company" through the member name in ContactProperties.
    /// </summary>
    [Garrora.HubSpot.PropertyNameAttribute(("Company"))]
    public class ContactCompany : IHasPropertyValue
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Holds its value as Int64 rather than string and, like GarroraCompanyID and GarroraContactID,
    /// does not implement IHasPropertyValue; ContactProperties.lastmodifieddate is typed with this
    /// class.
    /// </summary>
    public class LastModifiedDate
    {
        public System.Int64 value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Purchased AC Calc"))]
    public class PurchasedACCalc : IHasPropertyValue
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Shares the label "Lead Owner" with Leadowneremail further down.
    /// </summary>
    [Garrora.HubSpot.PropertyNameAttribute(("Lead Owner"))]
    public class LeadOwner : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Email Address"))]
    public class Email : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class GarroraCompanyID
    {
        public string value { get; set; }
    }

    public class GarroraContactID
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Target for the "properties" object of a contact. Each member name is the JSON key it binds
    /// to, and each holds a small wrapper object with a value member. Any key missing from the JSON
    /// leaves its member null, which is why the Contact accessors test for null before reading
    /// value.
    /// </summary>
    public class ContactProperties
    {
        public Lastname lastname { get; set; }
        public Firstname firstname { get; set; }
        public Website website { get; set; }
        public ContactCompany company { get; set; }
        public LastModifiedDate lastmodifieddate { get; set; }
        public Industry industry { get; set; }
        public PurchasedACCalc purchased_ac_calc { get; set; }
        public Email email { get; set; }
        /// <summary>
        /// Bound to the "phone" key; the Contact.phonenumber accessor reads it.
        /// </summary>
        public Phone phone { get; set; }

        /// <summary>
        /// Typed with the GarroraCompanyID and GarroraContactID wrappers even though the members
        /// are named clikcompanyid and clikcontactid; binding follows the member name, not the type
        /// name.
        /// </summary>
        public GarroraCompanyID clikcompanyid { get; set; }
        public GarroraContactID clikcontactid { get; set; }
        public HsAnalyticsLastUrl hs_analytics_last_url { get; set; }
        public NumUniqueConversionEvents num_unique_conversion_events { get; set; }
        public HsAnalyticsRevenue hs_analytics_revenue { get; set; }
        public Createdate createdate { get; set; }
        public HsAnalyticsFirstReferrer hs_analytics_first_referrer { get; set; }
        public HsEmailOptout hs_email_optout { get; set; }
        public DaysToClose days_to_close { get; set; }
        public HsPredictivecontactscore hs_predictivecontactscore { get; set; }
        public RecentConversionEventName recent_conversion_event_name { get; set; }
        public HsAnalyticsNumPageViews hs_analytics_num_page_views { get; set; }
        public PurchasedEllatraSoftware purchased_ellatra_software { get; set; }
        /// <summary>
        /// Numbered members such as this one bind only to a JSON key that includes the same digits,
        /// and each has its own wrapper class.
        /// </summary>
        public HsEmailOptout205679 hs_email_optout_205679 { get; set; }
        public HsPredictivecontactscorebucket hs_predictivecontactscorebucket { get; set; }
        public HsEmailOptout6644 hs_email_optout_6644 { get; set; }
        public HsIpTimezone hs_ip_timezone { get; set; }
        public FirstConversionDate first_conversion_date { get; set; }
        public IpZipcode ip_zipcode { get; set; }
        public HsAnalyticsAveragePageViews hs_analytics_average_page_views { get; set; }
        public NumConversionEvents num_conversion_events { get; set; }
        /// <summary>
        /// The trailing underscore is part of the member name, so the JSON key has to end with an
        /// underscore as well for this member to bind.
        /// </summary>
        public HowDidYouFindOutAboutGarrora how_did_you_find_out_about_garrora_ { get; set; }
        public Currentlyinworkflow currentlyinworkflow { get; set; }
        public IpLatlon ip_latlon { get; set; }
        public HsAnalyticsNumEventCompletions hs_analytics_num_event_completions { get; set; }
        public HsLifecyclestageCustomerDate hs_lifecyclestage_customer_date { get; set; }
        public HsLifecyclestageLeadDate hs_lifecyclestage_lead_date { get; set; }
        public FirstConversionEventName first_conversion_event_name { get; set; }
        public Ipaddress ipaddress { get; set; }
        public Other other { get; set; }
        public IpState ip_state { get; set; }
        public IpCountry ip_country { get; set; }
        public HsSocialNumBroadcastClicks hs_social_num_broadcast_clicks { get; set; }
        public HsAnalyticsLastTimestamp hs_analytics_last_timestamp { get; set; }
        public HsPersona hs_persona { get; set; }
        public HsAnalyticsNumVisits hs_analytics_num_visits { get; set; }
        public IpStateCode ip_state_code { get; set; }
        public HsSocialLinkedinClicks hs_social_linkedin_clicks { get; set; }
        public HsAnalyticsLastVisitTimestamp hs_analytics_last_visit_timestamp { get; set; }
        public HsSocialLastEngagement hs_social_last_engagement { get; set; }
        public HsAnalyticsSource hs_analytics_source { get; set; }
        public Leadowneremail leadowneremail { get; set; }
        public HsEmailOptout126931 hs_email_optout_126931 { get; set; }
        public HsEmailOptout126930 hs_email_optout_126930 { get; set; }
        public HsAnalyticsFirstUrl hs_analytics_first_url { get; set; }
        public Closedate closedate { get; set; }
        public IpCountryCode ip_country_code { get; set; }
        public HsAnalyticsFirstVisitTimestamp hs_analytics_first_visit_timestamp { get; set; }
        public HsAnalyticsFirstTimestamp hs_analytics_first_timestamp { get; set; }
        public HsSocialGooglePlusClicks hs_social_google_plus_clicks { get; set; }
        public HsAnalyticsLastReferrer hs_analytics_last_referrer { get; set; }
        public IndustryList industry_list { get; set; }
        public HsSocialFacebookClicks hs_social_facebook_clicks { get; set; }
        public LeadOwnerName lead_owner_name { get; set; }
        public IpCity ip_city { get; set; }
        public RecentConversionDate recent_conversion_date { get; set; }
        public HsAnalyticsSourceData2 hs_analytics_source_data_2 { get; set; }
        public HsSocialTwitterClicks hs_social_twitter_clicks { get; set; }
        public HsAnalyticsSourceData1 hs_analytics_source_data_1 { get; set; }
        /// <summary>
        /// Last member; wrapper classes may be declared before or after this class because
        /// declaration order does not matter in C#.
        /// </summary>
        public Lifecyclestage lifecyclestage { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Phone Number"))]
    public class Phone : IHasPropertyValue
    {
        public string value { get; set; }
    }

    /// <summary>
    /// One identity entry. timestamp is typed object, so whatever JSON value arrives is kept
    /// without conversion to a fixed type, and callers must check its runtime type before using it.
    /// </summary>
    public class Identity
    {
        public string type { get; set; }
        public string value { get; set; }
        public object timestamp { get; set; }
    }

    /// <summary>
    /// Groups the identities recorded under one vid; it is the element type of
    /// Contact.identity_profiles.
    /// </summary>
    public class IdentityProfile
    {
        public int vid { get; set; }
        public List<Identity> identities { get; set; }
    }

    /// <summary>
    /// The array is created with exactly two slots, both null until a caller assigns them; as a
    /// public field it is serialized, and any unassigned slot appears as null in the output.
    /// </summary>
    public class UpdateProperties
    {
        public UpdateProperty[] properties = new UpdateProperty[2];
    }


    /// <summary>
    /// One property/value pair for an update: property carries the key name and value its new text.
    /// </summary>
    public class UpdateProperty
    {
        public string property { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// Same single-string shape as the other wrappers; the label comes from PropertyNameAttribute.
    /// </summary>
    [Garrora.HubSpot.PropertyNameAttribute(("Purchased ELLATRA Software"))]
    public class PurchasedEllatraSoftware : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Last URL Visited"))]
    public class HsAnalyticsLastUrl : IHasPropertyValue
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Carries no PropertyNameAttribute, so no label is attached to this type; the same holds for
    /// every wrapper below that lacks the attribute.
    /// </summary>
    public class NumUniqueConversionEvents : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class HsAnalyticsRevenue : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class Createdate : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class HsAnalyticsFirstReferrer : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class HsEmailOptout : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Days To Close"))]
    public class DaysToClose : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class HsPredictivecontactscore : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class RecentConversionEventName : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsAnalyticsNumPageViews : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsEmailOptout205679 : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class HsPredictivecontactscorebucket : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class HsEmailOptout6644 : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsIpTimezone : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class FirstConversionDate : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class IpZipcode : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsAnalyticsAveragePageViews : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class NumConversionEvents : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("How Did You Find Out About Garrora"))]
    public class HowDidYouFindOutAboutGarrora : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class Currentlyinworkflow : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class IpLatlon : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class HsAnalyticsNumEventCompletions : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsLifecyclestageCustomerDate : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsLifecyclestageLeadDate : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class FirstConversionEventName : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class Ipaddress : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class Other : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class IpState : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class IpCountry : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsSocialNumBroadcastClicks : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsAnalyticsLastTimestamp : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class HsPersona : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsAnalyticsNumVisits : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class IpStateCode : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsSocialLinkedinClicks : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsAnalyticsLastVisitTimestamp : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class HsSocialLastEngagement : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsAnalyticsSource : IHasPropertyValue
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Carries the label "Lead Owner", the same one that LeadOwner carries, so the label alone does
    /// not tell the two types apart.
    /// </summary>
    [Garrora.HubSpot.PropertyNameAttribute(("Lead Owner"))]
    public class Leadowneremail : IHasPropertyValue
    {
        public string value { get; set; }
    }

    public class HsEmailOptout126931 : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsEmailOptout126930 : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsAnalyticsFirstUrl : IHasPropertyValue
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Date value kept as a string; any parsing is left to the reader.
    /// </summary>
    [Garrora.HubSpot.PropertyNameAttribute(("Closed Date"))]
    public class Closedate : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class IpCountryCode : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("First Time Visit"))]
    public class HsAnalyticsFirstVisitTimestamp : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class HsAnalyticsFirstTimestamp : IHasPropertyValue
    {
        public string value { get; set; }
    }


    /// <summary>
    /// Differs from LastModifiedDate only in letter case; C# treats the two as separate types, and
    /// this one keeps its value as a string.
    /// </summary>
    public class Lastmodifieddate : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Google Plus Clicks"))]
    public class HsSocialGooglePlusClicks : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Last Referrer"))]
    public class HsAnalyticsLastReferrer : IHasPropertyValue
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Carries the label "Industry", the same one that Industry carries, although it binds to the
    /// industry_list key.
    /// </summary>
    [Garrora.HubSpot.PropertyNameAttribute(("Industry"))]
    public class IndustryList : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Facebook Clicks"))]
    public class HsSocialFacebookClicks : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Lead Owner Name"))]
    public class LeadOwnerName : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("IP City"))]
    public class IpCity : IHasPropertyValue
    {
        public string value { get; set; }
    }


    public class RecentConversionDate : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Analytic Source Data 2"))]
    public class HsAnalyticsSourceData2 : IHasPropertyValue
    {
        public string value { get; set; }
    }


    [Garrora.HubSpot.PropertyNameAttribute(("Twitter Clicks"))]
    public class HsSocialTwitterClicks : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Analytic Source Data 1"))]
    public class HsAnalyticsSourceData1 : IHasPropertyValue
    {
        public string value { get; set; }
    }

    [Garrora.HubSpot.PropertyNameAttribute(("Lifecycle Stage"))]
    public class Lifecyclestage : IHasPropertyValue
    {
        public string value { get; set; }
    }

    /// <summary>
    /// Three flags with no JSON mapping of their own. Contact creates one in its constructor, so
    /// each starts with all three flags false.
    /// </summary>
    public class HubspotContactContainer
    {
        public Boolean garroraContact { get; set; }
        public Boolean garroraMaybe { get; set; }
        public Boolean garroraCompany { get; set; }
    }

    /// <summary>
    /// Wraps a single Property under "properties", an object rather than a list.
    /// </summary>
    public class JsonProperties
    {
        public Property properties { get; set; }
    }

    /// <summary>
    /// Same members as Company; the options list is typed object, so its entries keep whatever JSON
    /// form they arrive in.
    /// </summary>
    public class Property
    {
        public string name { get; set; }
        public string label { get; set; }
        public string description { get; set; }
        public string groupName { get; set; }
        public string type { get; set; }
        public string fieldType { get; set; }
        public bool formField { get; set; }
        public int displayOrder { get; set; }
        public List<object> options { get; set; }
    }


}
