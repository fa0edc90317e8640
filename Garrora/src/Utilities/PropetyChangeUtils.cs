/*
 * Evaluates configured property-change rules against an object's changed values and, when a rule
 * matches, sends that rule's enabled actions as email, SMS or internal messages.
 * CheckPropertyChange is the entry point. For each changed property it resolves a property type,
 * fetches candidate TPropertyChange rules, picks one with GetCorrectPropertyChange, and re-tests
 * it in a type-specific Check method before NotifyChange fans out to the actions. Recipients are
 * resolved per action from special pseudo-names, groups, a site or company property, or direct
 * contact details, and message text gets the object's tags replaced. Every send ends by
 * constructing TMessageQueue entries, and email sends may also log a completed outgoing call on
 * the object.
 */
using Core.Exceptions;
using Garrora.Data;
using Garrora.Interfaces;
using Garrora.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Garrora.Utilities
{
    /// <summary>
    /// All members are static, so callers use the class name and no instance carries state between
    /// calls.
    /// </summary>
    public class PropetyChangeUtils
    {
        /// <summary>
        /// Counts only rules whose ParentType has T as its direct base type. A rule whose
        /// ParentType derives from T through an intermediate class is not counted.
        /// </summary>
        public static bool ObjectHasNotifications<T>() where T : TBase
        {
            var objectType = typeof(T);
            var items = TPropertyChange.GetList().FindAll(o => o.ParentType.BaseType == objectType);
            return items != null && items.Count > 0;
        }

        /// <summary>
        /// Inserts a space between each lowercase letter and the uppercase letter that follows it,
        /// so "JobSheet" becomes "Job Sheet". Runs of capitals and digits are left alone, so
        /// "SMSLog" stays "SMSLog".
        /// </summary>
        internal static string SplitByUpper(string typeName)
        {
            return Regex.Replace(typeName, "([a-z])([A-Z])", "$1 $2");
        }

        public static bool ObjectCanReceiveNotifications(TBase baseObject)
        {
            var canReceiveCommunications = true;

            if (baseObject is IHasCompany && (baseObject as IHasCompany).Company != null)
            {
                canReceiveCommunications = true;
            }

            return canReceiveCommunications;
        }

        /// <summary>
        /// baseDictionary maps property names to old and new values, and only entries whose values
        /// differ are examined. When classificationLink is given, every entry is treated as a
        /// classification value, and the link's Classification decides the type used for rule
        /// selection. Returns at once for a null object or a null or empty dictionary.
        /// </summary>
        public static void CheckPropertyChange(TBase baseObject, Dictionary<string, TPropertyValueContainer> baseDictionary, TClassificationLink classificationLink = null)
        {
            if (baseDictionary == null || baseDictionary.Count <= 0 || baseObject == null)
            {
                return;
            }

            foreach (var property in baseDictionary.Keys)
            {
                if (baseDictionary[property].OldValue != baseDictionary[property].NewValue)
                {
                    // Derives the friendly type name used to look up rules. The runtime type's
                    // first character is dropped and the rest is split on case changes, so a TJob
                    // gives "Job" and a TSalesOrder gives "Sales Order".
                    var baseObjectType = SplitByUpper(baseObject.GetType().Name.Remove(0, 1));
                    // With a classification link the type is fixed to TClassification. Otherwise
                    // it comes from the property's UserVisible attribute, not its CLR type, so a
                    // property without that attribute yields null and is skipped below.
                    var propertyType = classificationLink != null ? typeof(TClassification) : GetPropertyTypeFromNameAndObject(property, baseObject);
                    if (propertyType == null)
                    {
                        // This skips only this property; properties after one with no resolvable
                        // type are still checked.
                        continue;
                    }

                    // Candidate rules for this property name, friendly object name and property
                    // type. Several may come back, and GetCorrectPropertyChange narrows them to
                    // one.
                    var propertyChanges = TPropertyChange.GetList(property, baseObjectType, propertyType);
                    TPropertyChange propertyChange = null;

                    // A null NewValue never selects a rule, so clearing a value triggers nothing.
                    if (propertyChanges.Count > 0 && baseDictionary[property].NewValue != null)
                    {
                        propertyChange = GetCorrectPropertyChange(baseDictionary[property].NewValue, propertyChanges, property, baseObject, classificationLink);
                    }

                    if (propertyChange != null && baseDictionary[property].NewValue != null)
                    {
                        // Dispatch is on the chosen rule's PropertyType, not on the type computed
                        // above. A classification rule with a root classification is split by
                        // whether that root is free-form, with values typed by FreeType, or a
                        // fixed list whose values are classification IDs.
                        if (propertyChange.PropertyType == typeof(TClassification) && propertyChange.RootClassification != null)
                        {
                            if (propertyChange.RootClassification.ClassificationType == eClassificationType.Free || propertyChange.RootClassification.ClassificationType == eClassificationType.FreeMulti)
                            {
                                if (propertyChange.RootClassification.FreeType == eClassificationFreeType.DateTime)
                                {
                                    // NewValue must be a boxed DateTime here; any other type
                                    // throws InvalidCastException, which is not caught.
                                    CheckDateTime((DateTime)baseDictionary[property].NewValue, baseObject, propertyChange);
                                }
                                else if (baseDictionary[property].NewValue != null)
                                {
                                    CheckString(baseDictionary[property].NewValue.ToString(), baseObject, propertyChange);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Unboxing requires NewValue to be exactly an int, so a long,
                                    // string or other type throws. The catch rethrows with the
                                    // property, object, rule ID, classification type, value type
                                    // and value in the message so the failing value can be traced.
                                    CheckClassification((int)baseDictionary[property].NewValue, baseObject, propertyChange);
                                }
                                catch (InvalidCastException invalidCastException)
                                {
                                    throw new Exception(
                                        $"CheckPropertyChange propertyName: {property}, baseObject: {baseObject.ToString()}, propertyChangeID: {propertyChange.ID}, c_type: {propertyChange.RootClassification.ClassificationType}, val_type: {baseDictionary[property].NewValue?.GetType()}, newValue: {baseDictionary[property].NewValue}",
                                        invalidCastException
                                    );
                                }
                            }
                        }
                        else if (propertyChange.PropertyType == typeof(DateTime))
                        {
                            // Non-classification DateTime rules use the same date-only test as
                            // free-form date classifications.
                            CheckDateTime((DateTime)baseDictionary[property].NewValue, baseObject, propertyChange);
                        }
                        else if (propertyChange.PropertyType == typeof(bool))
                        {
                            // NewValue must be a boxed bool or the cast throws.
                            CheckBoolean((bool)baseDictionary[property].NewValue, baseObject, propertyChange);
                        }
                        else if (baseDictionary[property].NewValue != null)
                        {
                            // Every other type, enums and numbers included, is compared as its
                            // ToString() text.
                            CheckString(baseDictionary[property].NewValue.ToString(), baseObject, propertyChange);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a public property by exact name on the runtime type and returns the Type
        /// declared in its UserVisible attribute. Returns null when the property does not exist or
        /// has no such attribute, which callers treat as no rule applying.
        /// </summary>
        private static Type GetPropertyTypeFromNameAndObject(string propertyName, TBase baseObject)
        {
            var baseInfo = baseObject.GetType().GetProperty(propertyName);
            if (baseInfo == null)
            {
                return null;
            }
            var item = (UserVisibleAttribute)Attribute.GetCustomAttribute(baseInfo, typeof(UserVisibleAttribute));
            if (item == null)
            {
                return null;
            }
            return item.PropertyType;
        }

        /// <summary>
        /// Maps a classification to the value type its links hold. A classification that is neither
        /// Free nor FreeMulti holds TClassification IDs, and free ones map through
        /// classificationFreeTypeToTypeDictionary by FreeType. Returns null when the FreeType has
        /// no entry, and GetCorrectPropertyChange then selects no rule.
        /// </summary>
        public static Type GetPropertyType(TClassification classiciation)
        {
            Type result = null;

            if (classiciation.ClassificationType != eClassificationType.Free && classiciation.ClassificationType != eClassificationType.FreeMulti)
            {
                result = typeof(TClassification);
            }
            else if (TClassification.classificationFreeTypeToTypeDictionary.ContainsKey(classiciation.FreeType))
            {
                result = TClassification.classificationFreeTypeToTypeDictionary[classiciation.FreeType];
            }

            return result;
        }

        /// <summary>
        /// Chooses one rule in two passes: first a rule whose target matches the new value exactly,
        /// then a catch-all rule with no target set. List.Find returns the first match, so when
        /// several rules qualify, the order of propertyChanges decides. The branch follows the type
        /// from the link or the UserVisible attribute, and a null type returns null.
        /// </summary>
        private static TPropertyChange GetCorrectPropertyChange(object target, List<TPropertyChange> propertyChanges, string propertyName, TBase baseObject, TClassificationLink link = null)
        {
            TPropertyChange correctItem = null;

            var type = link != null ? GetPropertyType(link.Classification) : GetPropertyTypeFromNameAndObject(propertyName, baseObject);
            if (type == null)
            {
                return null;
            }

            if (type.Equals(typeof(TClassification)))
            {
                var targetClassificationID = -1;

                // The value's text is parsed as a classification ID. Example: NewValue 42 first
                // looks for a rule with ClassificationToID 42; if there is none, it takes the
                // first rule whose ClassificationToID is -1 or 0, and CheckClassification lets
                // either of those fire for any classification.
                if (int.TryParse(target.ToString(), out targetClassificationID))
                {
                    correctItem = propertyChanges.Find(o => o.ClassificationToID == targetClassificationID);

                    if (correctItem == null)
                    {
                        correctItem = propertyChanges.Find(o => o.ClassificationToID == -1 || o.ClassificationToID == 0);
                    }
                }
                else
                {
                    // Non-numeric text matches a rule's UserValue by Equals against the raw value
                    // object, and this path has no catch-all fallback.
                    correctItem = propertyChanges.Find(o => o.UserValue?.Equals(target) ?? false);
                }
            }
            else if (type.Equals(typeof(DateTime)))
            {
                // The target must be an unboxed DateTime. Only the date part is compared, matching
                // the date-only test in CheckDateTime.
                var targetDateTime = (DateTime)target;
                correctItem = propertyChanges.Find(o => o.DateTargetTo.HasValue && o.DateTargetTo.Value.Date == targetDateTime.Date);

                if (correctItem == null)
                {
                    // DateTargetTo.Equals(null) is true only for a nullable with no value, so this
                    // picks the first rule that has no date target.
                    correctItem = propertyChanges.Find(o => o.DateTargetTo.Equals(null));
                }
            }
            else if (type.Equals(typeof(DateTime?)))
            {
                // A boxed DateTime? with a value unboxes as a plain DateTime, so this cast works
                // for either, and NewValue is already known to be non-null here. Unlike the
                // DateTime branch, this comparison uses the full date and time.
                var targetDateTime = ((DateTime?)target).Value;
                correctItem = propertyChanges.Find(o => o.DateTargetTo.Equals(targetDateTime));

                if (correctItem == null)
                {
                    correctItem = propertyChanges.Find(o => o.DateTargetTo.Equals(null));
                }
            }
            else if (type.Equals(typeof(bool)))
            {
                var tartgetBool = (bool)target;
                // bool.ToString() gives "True" or "False", and string.Equals is case-sensitive, so
                // only TargetToText in exactly that casing matches in this pass. CheckBoolean
                // later parses the text without regard to case.
                correctItem = propertyChanges.Find(o => !string.IsNullOrEmpty(o.TargetToText) && o.TargetToText.Equals(tartgetBool.ToString()));

                if (correctItem == null)
                {
                    // Catch-all: a rule with null or empty TargetToText fires for any value. The
                    // enum and string branches below use the same fallback.
                    correctItem = propertyChanges.Find(o => (o.TargetToText == null || (o.TargetToText.Equals(""))));
                }
            }
            else if (type.IsSubclassOf(typeof(Enum)))
            {
                // Enum.Parse accepts either a member name or its numeric text, so a value stored
                // as 2 and one stored as its name both become the name before the comparison with
                // TargetToText. Text that is neither throws ArgumentException.
                var targetEnum = (Enum)Enum.Parse(type, target.ToString());
                var targetString = targetEnum.ToString();
                correctItem = propertyChanges.Find(o => !string.IsNullOrEmpty(o.TargetToText) && o.TargetToText.Equals(targetString));

                if (correctItem == null)
                {
                    correctItem = propertyChanges.Find(o => (o.TargetToText == null || (o.TargetToText.Equals(""))));
                }
            }
            else
            {
                // Other types match by ordinal, case-sensitive comparison of ToString() with
                // TargetToText.
                var targetString = target.ToString();
                correctItem = propertyChanges.Find(o => !string.IsNullOrEmpty(o.TargetToText) && o.TargetToText.Equals(targetString));

                if (correctItem == null)
                {
                    correctItem = propertyChanges.Find(o => (o.TargetToText == null || (o.TargetToText.Equals(""))));
                }
            }

            return correctItem;
        }

        /// <summary>
        /// Re-tests the chosen rule against the value. A positive ClassificationToID must equal the
        /// new ID, while 0 or a negative ID fires for any value. All four Check methods follow this
        /// pattern of a specific target or a catch-all.
        /// </summary>
        private static void CheckClassification(int propertyValue, TBase baseObject, TPropertyChange propertyChange)
        {
            if (propertyChange.ClassificationToID > 0)
            {
                if (propertyValue == propertyChange.ClassificationToID)
                {
                    PropetyChangeUtils.NotifyChange(baseObject, propertyChange);
                }
            }
            else
            {
                PropetyChangeUtils.NotifyChange(baseObject, propertyChange);
            }
        }

        /// <summary>
        /// Only the date parts are compared, so a value at any time on the target day fires the
        /// rule. A rule without DateTargetTo fires for every date.
        /// </summary>
        private static void CheckDateTime(DateTime propertyValue, TBase baseObject, TPropertyChange propertyChange)
        {
            if (propertyChange.DateTargetTo.HasValue)
            {
                if (propertyValue.Date == propertyChange.DateTargetTo.Value.Date)
                {
                    PropetyChangeUtils.NotifyChange(baseObject, propertyChange);
                }
            }
            else
            {
                PropetyChangeUtils.NotifyChange(baseObject, propertyChange);
            }
        }

        private static void CheckBoolean(bool propertyValue, TBase baseObject, TPropertyChange propertyChange)
        {
            if (!string.IsNullOrEmpty(propertyChange.TargetToText))
            {
                // Boolean.Parse ignores case and surrounding whitespace, but throws
                // FormatException for any other text, such as "yes".
                if (propertyValue == Boolean.Parse(propertyChange.TargetToText))
                {
                    PropetyChangeUtils.NotifyChange(baseObject, propertyChange);
                }
            }
            else
            {
                PropetyChangeUtils.NotifyChange(baseObject, propertyChange);
            }
        }

        private static void CheckString(string propertyValue, TBase baseObject, TPropertyChange propertyChange)
        {
            if (!string.IsNullOrEmpty(propertyChange.TargetToText))
            {
                // Ordinal, case-sensitive match, so "Open" does not match "open".
                if (propertyValue.Equals(propertyChange.TargetToText))
                {
                    PropetyChangeUtils.NotifyChange(baseObject, propertyChange);
                }
            }
            else
            {
                PropetyChangeUtils.NotifyChange(baseObject, propertyChange);
            }
        }

        /// <summary>
        /// Runs only enabled actions. An email action receives its whole recipient list in one
        /// call, so one message is rendered and at most one call is logged per action. Other action
        /// types are sent once per recipient.
        /// </summary>
        private static void NotifyChange(TBase baseObject, TPropertyChange propertyChange)
        {
            foreach (var propertyAction in propertyChange.PropertyActions.Where(action => action.ActionEnabled))
            {
                if (propertyAction.PropertyActionType == ePropertyActionType.Email)
                {
                    PropetyChangeUtils.SendEmail(baseObject, propertyAction, propertyAction.ActionRecipients);
                }
                else
                {
                    foreach (var recipient in propertyAction.ActionRecipients)
                    {
                        PropetyChangeUtils.SendPropertyChangeMessage(baseObject, propertyAction, recipient);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the classification whose Description equals the rule's DisplayName and returns its
        /// children, with an unsaved "*" entry inserted at index 0. Returns an empty list when no
        /// description matches.
        /// </summary>
        public static List<TClassification> GetInternalClassifications(TPropertyChange propertyChange)
        {
            var result = new List<TClassification>();

            var classification = TClassification.GetList().Find(o => o.Description == propertyChange.DisplayName);
            if (classification != null)
            {
                result = TClassification.GetChildList(classification.ID);
                result.Insert(0, new TClassification() { Description = "*" });
            }

            return result;
        }

        /// <summary>
        /// Expression-bodied property, so a new dictionary is built on every access. Only jobs and
        /// quotes have a classification table here; every other type gets an empty list from
        /// GetClassifications.
        /// </summary>
        private static Dictionary<Type, eClassificationTableName> ClassificationTableNames => new Dictionary<Type, eClassificationTableName>
        {
            { typeof(TJob), eClassificationTableName.JobSheet },
            { typeof(TQuote), eClassificationTableName.Quote }
        };

        /// <summary>
        /// Resolves a friendly object name to a type and returns the classifications in use for
        /// that type's table. Returns an empty list when the name does not resolve or the type has
        /// no table entry.
        /// </summary>
        public static List<TClassification> GetClassifications(string baseObject)
        {
            var result = new List<TClassification>();

            var objectType = ResolveByFriendlyName(baseObject);
            if (objectType != null && ClassificationTableNames.ContainsKey(objectType))
            {
                result = TClassification.GetAllInUse(ClassificationTableNames[objectType]);
            }

            return result;
        }

        /// <summary>
        /// Handles per-recipient actions only. NotifyChange routes Email to SendEmail, and any
        /// other action type passes through this switch with no effect.
        /// </summary>
        private static void SendPropertyChangeMessage(TBase baseObject, TPropertyAction propertyAction, TActionRecipient actionRecipient)
        {
            switch (propertyAction.PropertyActionType)
            {
                case ePropertyActionType.Internal:
                    SendInternalMessage(baseObject, propertyAction, actionRecipient);
                    break;
                case ePropertyActionType.SMS:
                    SendSMS(baseObject, propertyAction, actionRecipient);
                    break;
            }
        }

        /// <summary>
        /// Returns the first type whose metadata FriendlyName equals the text exactly, or null when
        /// none does.
        /// </summary>
        public static Type ResolveByFriendlyName(string friendlyName)
        {
            return TConst.ObjectMetadata.Keys.FirstOrDefault(key => TConst.ObjectMetadata[key].FriendlyName.Equals(friendlyName));
        }

        public static Type ResolveByDatabaseName(string databaseTable)
        {
            // Same lookup keyed by DatabaseTable; returns null when no table name matches.
            return TConst.ObjectMetadata.Keys.FirstOrDefault(key => TConst.ObjectMetadata[key].DatabaseTable.Equals(databaseTable));
        }

        /// <summary>
        /// Looks up metadata by database table name and returns its UserVisible flag.
        /// </summary>
        public static bool IsUserVisible(string databaseTable)
        {
            var result = TConst.ObjectMetadata.Values.FirstOrDefault(value => value.DatabaseTable.Equals(databaseTable));
            return result.UserVisible;
        }

        /// <summary>
        /// Finds a contact for a special recipient by scanning the object's public properties for
        /// ActionRecipient attributes whose DisplayName equals the recipient's
        /// RecipientDisplayName. Each match is read and reduced to one contact holder. Later
        /// matches overwrite earlier ones, so the last matching property wins. Returns null when
        /// nothing matches, and callers then fall back to the "** ... **" pseudo-names.
        /// </summary>
        private static IHasContactItems GetSpecialRecipient(TBase baseObject, TPropertyChange propertyChange, TActionRecipient recipient)
        {
            IHasContactItems recipientSpecial = null;

            foreach (PropertyInfo pInfo in baseObject.GetType().GetProperties()) // 1. TJob.ResponsibleContact
            {
                // 2. See if c# type has an attribute of 'ActionRecipient'.
                // If so, see if it's one of the special recipient types by matching DisplayName, then
                // fetch gathered recipient (stored in an IHasContactItems field) based on posted
                // SETTINGS.RecipientDisplayName.
                var customAttributes = pInfo.GetCustomAttributes(typeof(ActionRecipient), false);

                if (customAttributes != null)
                {
                    foreach (ActionRecipient actionRecipient in customAttributes)
                    {
                        if (actionRecipient.DisplayName.Equals(recipient.RecipientDisplayName))
                        {
                            var recipientObject = pInfo.GetValue(baseObject, null);
                            // A company property gives its invoice contact on invoices and credits
                            // and its main company contact elsewhere. Either may be null when no
                            // contact carries that flag.
                            if (pInfo.PropertyType == typeof(TCompany))
                            {
                                var company = (IHasContacts)recipientObject;
                                if (company != null && company.Contacts != null)
                                {
                                    if (baseObject is TInvoice || baseObject is TCredit)
                                    {
                                        recipientSpecial = company.Contacts.Find(contact => contact.InvoiceCompanyContact);
                                    }
                                    else
                                    {
                                        recipientSpecial = company.Contacts.Find(contact => contact.MainCompanyContact);
                                    }
                                }
                            }
                            else if (pInfo.PropertyType == typeof(TAddress))
                            {
                                // Address properties resolve to the contact flagged as main
                                // address contact.
                                var hasContacts = (IHasContacts)recipientObject;
                                if (hasContacts != null && hasContacts.Contacts != null)
                                {
                                    recipientSpecial = hasContacts.Contacts.Find(contact => contact.MainAddressContact);
                                }
                            }
                            else if (pInfo.PropertyType == typeof(TContact))
                            {
                                // A contact property is used directly, because the contact itself
                                // holds contact items.
                                recipientSpecial = (IHasContactItems)recipientObject;
                            }
                        }
                    }
                }
            }

            return recipientSpecial;
        }

        /// <summary>
        /// Builds one email for all recipients of the action. The body and subject are rendered
        /// once from the triggering object's tags, and a blank subject becomes "AUTOMATED MESSAGE".
        /// Addresses are collected into smtp.Recipients, and each address then gets its own queue
        /// entry.
        /// </summary>
        internal static void SendEmail(TBase baseObject, TPropertyAction propertyAction, IEnumerable<TActionRecipient> actionRecipients)
        {
            var message = TTagReplacement.FindAndReplaceTagsFromHTML(baseObject, propertyAction.MessageHTML, propertyAction.MessagePlainText);

            var smtp = new SMTP()
            {
                Message = message,
                Subject = string.IsNullOrEmpty(propertyAction.Subject) ? "AUTOMATED MESSAGE" : TTagReplacement.FindAndReplaceTags(baseObject, propertyAction.Subject),
                SendAsHTML = true
            };

            // in MS Graph mode there is no default email
            if (Settings.MSGraph.SendAutomatedEmailsViaMSGraph)
            {
                smtp.FromAddress = propertyAction.FromEmail;
            }
            else
            {
                // SMTP mode falls back to Settings.SMTP.FromAddress when the action has no
                // FromEmail of its own.
                smtp.FromAddress = string.IsNullOrEmpty(propertyAction.FromEmail) ? Settings.SMTP.FromAddress : propertyAction.FromEmail;
            }

            foreach (var recipient in actionRecipients)
            {
                // 1. Some actions may have a recipient.UseSpecialRecipient = true, in which case grab a recipientSpecial object of
                // type IHasContactItems based on the name of the recipient stored in actionRecipient.RecipientDisplayName. Send the
                // mesage to that recipient.
                //
                // 2. Else, if the recipient is a group (actionRecipient.GroupID), fetch all USERS in that group, get the email
                // address from users, and send the message to those recipients.
                //
                // 3. Else, if the recipient is at a company or site, get the c# type from the friendly name in
                // PropertyChange.BaseObject, take the company/site object named by actionRecipient.RecipientSiteOrCompany and
                // send the message to the email address of its main company contact.
                //
                // 4. Else, send the message to the custom contact info or to the recipient's contact item.

                if (recipient.UseSpecialRecipient) // step 1 in description above.
                {
                    // The attribute-based lookup runs first; the pseudo-names below apply only
                    // when no attributed property matched.
                    var recipientSpecial = GetSpecialRecipient(baseObject, propertyAction.PropertyChange, recipient);
                    if (recipientSpecial == null)
                    {
                        // The account manager also gets an internal message when linked to a user,
                        // in addition to being an email recipient.
                        if (recipient.RecipientDisplayName == "** ACCOUNT MANAGER **")
                        {
                            if (baseObject is IHasCompany && (baseObject as IHasCompany).Company != null)
                            {
                                var accountManager = (baseObject as IHasCompany).Company.AccountManager;
                                if (accountManager != null)
                                {
                                    if (accountManager.User != null)
                                    {
                                        SendSingleInternalMessage(baseObject, accountManager.User.ID, propertyAction);
                                    }
                                    // Only the first contact item of type Email is used.
                                    var accountManagerEmail = accountManager.ContactItems.Find(o => o.ContactType == eContactMethod.Email);
                                    if (accountManagerEmail != null)
                                    {
                                        smtp.Recipients.Add(accountManagerEmail.Value);
                                    }
                                }
                            }
                        }
                        else if (recipient.RecipientDisplayName == "** ENGINEERS **")
                        {
                            if (baseObject is TJob)
                            {
                                var job = baseObject as TJob;
                                // Every planning entry whose contact has an email address adds
                                // that address; this applies to jobs only.
                                foreach (var item in job.EngineerPlanningsEntries)
                                {
                                    if (item.Contact != null && !string.IsNullOrEmpty(item.Contact.EmailAddress))
                                    {
                                        smtp.Recipients.Add(item.Contact.EmailAddress);
                                    }
                                }
                            }
                        }
                        else if (recipient.RecipientDisplayName == "** RESPONSIBLE CONTACT **")
                        {
                            // The responsible contact comes from ResponsibleContact on jobs and
                            // sales orders but from ResponsibleUserObject on quotes. Other object
                            // types add no address.
                            if (baseObject is TJob)
                            {
                                var job = baseObject as TJob;
                                if (job.ResponsibleContact != null && !string.IsNullOrEmpty(job.ResponsibleContact.EmailAddress))
                                {
                                    smtp.Recipients.Add(job.ResponsibleContact.EmailAddress);
                                }
                            }
                            else if (baseObject is TQuote)
                            {
                                var quote = baseObject as TQuote;
                                if (quote.ResponsibleUserObject != null && !string.IsNullOrEmpty(quote.ResponsibleUserObject.EmailAddress))
                                {
                                    smtp.Recipients.Add(quote.ResponsibleUserObject.EmailAddress);
                                }
                            }
                            else if (baseObject is TSalesOrder)
                            {
                                var salesOrder = baseObject as TSalesOrder;
                                if (salesOrder.ResponsibleContact != null && !string.IsNullOrEmpty(salesOrder.ResponsibleContact.EmailAddress))
                                {
                                    smtp.Recipients.Add(salesOrder.ResponsibleContact.EmailAddress);
                                }
                            }
                        }
                    }
                    else
                    {
                        // For a contact holder found through attributes, its first non-null Email
                        // contact item is used.
                        var recipientSpecialContactItem = recipientSpecial.ContactItems.Find(o => o != null && o.ContactType == eContactMethod.Email);
                        if (recipientSpecialContactItem != null)
                        {
                            smtp.Recipients.Add(recipientSpecialContactItem.Value);
                        }
                    }
                }
                else if (recipient.GroupID > 0) // step 2 in description above.
                {
                    // Group members contribute through ObjectWithContactItems: company users by
                    // their company's email, contact users by their own.
                    var group = recipient.Group;

                    if (group != null && group.Users != null && group.Users.Count > 0)
                    {
                        // Members without contact items or without an Email item are filtered out
                        // before any address is added.
                        var contactItems = ObjectWithContactItems(group).Where(objectWithContactItem => objectWithContactItem.ContactItems != null)
                            .Select(objectWithContactItem => objectWithContactItem.ContactItems.Find(o => o.ContactType == eContactMethod.Email)).Where(contactItem => contactItem != null);
                        foreach (var contactItem in contactItems)
                        {
                            if (contactItem != null)
                            {
                                smtp.Recipients.Add(contactItem.Value);
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(recipient.RecipientSiteOrCompany)) // step 3 in description above.
                {
                    // Step 3 reads the site or company object from the triggering object by
                    // property name; GetObjectWithContacts has the preconditions.
                    var objectWithContacts = GetObjectWithContacts(baseObject, propertyAction, recipient);

                    if (objectWithContacts != null && objectWithContacts.Contacts != null)
                    {
                        // Only the first email item of the main company contact is used.
                        var contact = GetMainCompanyContact(objectWithContacts)?.ContactItems?.Find(o => o.ContactType == eContactMethod.Email);

                        // ...and add it to the array send list.
                        var emailAddressString = contact?.Value;
                        if (string.IsNullOrEmpty(emailAddressString))
                        {
                            emailAddressString = "";
                        }

                        smtp.Recipients.Add(emailAddressString);
                    }
                }
                else // step 4 in description above.
                {
                    var emailAddressString = "";

                    // Custom contact info takes precedence over the stored contact item, and an
                    // empty result adds nothing.
                    if (recipient.UseCustomRecipent)
                    {
                        emailAddressString = recipient.RecipientCustomContactInfo;
                    }
                    else
                    {
                        var contact = recipient.ContactItem;

                        if (contact != null)
                        {
                            emailAddressString = contact.Value;
                        }
                    }

                    if (!string.IsNullOrEmpty(emailAddressString))
                    {
                        smtp.Recipients.Add(emailAddressString);
                    }
                }
            }

            foreach (var recipients1 in smtp.Recipients)
            {
                // One queue entry per address, each with the same rendered message, subject and
                // sender, plus the action's IncludeGarroraCert and PrintTemplateID.
                new TMessageQueue(propertyAction.IncludeGarroraCert, propertyAction.PrintTemplateID, recipients1, smtp.FromAddress, smtp.Message, smtp.Subject, baseObject, false);
            }

            // A call record is logged only if at least one address was collected and the object
            // implements IHasCalls.
            if (smtp.Recipients.Count > 0 && baseObject is IHasCalls)
            {
                var sb = new StringBuilder();

                foreach (var item in smtp.Recipients)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }

                    sb.Append(item);
                }

                // Notes gets the rendered message followed by the addresses joined with ", ". The
                // call is dated now, marked outgoing and complete, assigned to the current user's
                // contact, and linked to the object's table and ID, plus its company when there is
                // one, before Update saves it.
                var call = new TCall(TCall.eCallType.Call);
                call.Add(); // add this first to store
                // Classifies the call as email by mapping eContactMethod.Email into the
                // "Communication Type" classification list.
                call.TypeClassificationID = EnumToClassification.GetClassificationFromEnum(eContactMethod.Email, "Communication Type").ID;
                call.Outgoing = true;
                call.Complete = true;
                call.Notes = call.Notes + message + "<p>Recipients:" + sb.ToString(); ;
                call.CallDateAndTime = DateTime.Now;
                call.AssignedContactID = TBase.GetUserInfo().User.ContactID;

                if (baseObject is IHasCompany)
                {
                    if ((baseObject as IHasCompany).Company != null)
                    {
                        call.CompanyID = (baseObject as IHasCompany).Company.ID;
                    }
                }

                call.ForeignTable = baseObject.DatabaseTable;
                call.ForeignID = baseObject.ID;
                call.AssignedContactID = TBase.GetUserInfo().User.ContactID;
                call.Update();
            }
        }

        /// <summary>
        /// Returns the first contact flagged MainCompanyContact. Returns null for a null or empty
        /// list, or when no contact has the flag.
        /// </summary>
        private static TContact GetMainCompanyContact(IHasContacts itemWithContacts)
        {
            if (itemWithContacts.Contacts == null || itemWithContacts.Contacts.Count <= 0)
            {
                return null;
            }

            return itemWithContacts.Contacts.Find(c => c.MainCompanyContact);
        }

        /// <summary>
        /// Resolves the type from the rule's BaseObject friendly name, reads the property named by
        /// RecipientSiteOrCompany from the triggering object, and casts the value to IHasContacts.
        /// The friendly name must resolve and the property must exist on that type, otherwise the
        /// reflection chain dereferences null and throws.
        /// </summary>
        private static IHasContacts GetObjectWithContacts(TBase baseObject, TPropertyAction propertyAction, TActionRecipient actionRecipient)
        {
            if (string.IsNullOrEmpty(actionRecipient.RecipientSiteOrCompany))
            {
                return null;
            }

            var objectType = ResolveByFriendlyName(propertyAction.PropertyChange.BaseObject);
            var column = actionRecipient.RecipientSiteOrCompany; // just the raw database name of "Site" or "Company."

            return (IHasContacts)objectType.GetProperty(column).GetValue(baseObject, null);
        }

        /// <summary>
        /// Flattens a group's users into contact holders. Company-type users contribute their
        /// company, contact-type users their contact, and users of any other type are skipped.
        /// Returns an empty list for a group without users.
        /// </summary>
        private static IEnumerable<IHasContactItems> ObjectWithContactItems(TGroup group)
        {
            var result = new List<IHasContactItems>();

            if (group.Users == null || group.Users.Count <= 0)
            {
                return result;
            }

            foreach (var user in group.Users)
            {
                switch (user.UserType)
                {
                    case TUser.eUserTypes.Company:
                        result.Add(user.Company);
                        break;
                    case TUser.eUserTypes.Contact:
                        result.Add(user.Contact);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same precedence as email: special recipient first, then group, then
        /// everything else through SendSingleSMS. Each send renders the plain-text message with the
        /// object's tags and records the number in Settings.TextMessage.LastMessageSentTo, so after
        /// several sends it holds the last number.
        /// </summary>
        private static void SendSMS(TBase baseObject, TPropertyAction propertyAction, TActionRecipient actionRecipient)
        {
            if (actionRecipient.UseSpecialRecipient) // special recipient example: TJobA.ResponsibleContact
            {
                var specialRecipient = GetSpecialRecipient(baseObject, propertyAction.PropertyChange, actionRecipient);
                // Unlike SendEmail, the pseudo-names below are also tried when an attributed
                // holder exists but its ContactItems is null.
                if (specialRecipient != null && specialRecipient.ContactItems != null)
                {
                    // Only the first Mobile contact item is texted; if there is none, nothing is
                    // sent and the pseudo-names are not tried.
                    var mobile = specialRecipient.ContactItems.Find(o => o.ContactType == eContactMethod.Mobile);
                    if (mobile != null)
                    {
                        var recipient = mobile.Value;
                        var fromNumber = Settings.TextMessage.FromNumber;
                        var message = TTagReplacement.FindAndReplaceTags(baseObject, propertyAction.MessagePlainText);
                        new TMessageQueue(eMessageTransport.SMS, recipient, fromNumber, message, "Garrora4 Property Change", false);
                        Settings.TextMessage.LastMessageSentTo = recipient;
                    }
                }
                else if (actionRecipient.RecipientDisplayName == "** ACCOUNT MANAGER **")
                {
                    if (baseObject is IHasCompany && (baseObject as IHasCompany).Company != null)
                    {
                        var accountManager = (baseObject as IHasCompany).Company.AccountManager;
                        if (accountManager != null)
                        {
                            var mobile = accountManager.ContactItems.Find(o => o.ContactType == eContactMethod.Mobile);

                            if (mobile != null)
                            {
                                var recipient = mobile.Value;
                                var fromNumber = Settings.TextMessage.FromNumber;
                                var message = TTagReplacement.FindAndReplaceTags(baseObject, propertyAction.MessagePlainText);
                                new TMessageQueue(eMessageTransport.SMS, recipient, fromNumber, message, "Garrora4 Property Change", false);
                                Settings.TextMessage.LastMessageSentTo = recipient;
                            }
                        }
                    }
                }
                else if (actionRecipient.RecipientDisplayName == "** ENGINEERS **")
                {
                    if (baseObject is TJob)
                    {
                        var job = baseObject as TJob;
                        foreach (var item in job.EngineerPlanningsEntries)
                        {
                            // Engineers are texted through their contact's Mobile field directly,
                            // not through contact items.
                            if (item.Contact != null && !string.IsNullOrEmpty(item.Contact.Mobile))
                            {
                                var recipient = item.Contact.Mobile;
                                var fromNumber = Settings.TextMessage.FromNumber;
                                var message = TTagReplacement.FindAndReplaceTags(baseObject, propertyAction.MessagePlainText);
                                new TMessageQueue(eMessageTransport.SMS, recipient, fromNumber, message, "Garrora4 Property Change", false);
                                Settings.TextMessage.LastMessageSentTo = recipient;
                            }
                        }
                    }
                }
                else if (actionRecipient.RecipientDisplayName == "** RESPONSIBLE CONTACT **")
                {
                    // Uses the same per-type responsible contact as SendEmail. textTo stays empty,
                    // and nothing is sent, for other object types or missing numbers.
                    var textTo = string.Empty;

                    if (baseObject is TJob)
                    {
                        var job = baseObject as TJob;
                        if (job.ResponsibleContact != null && !string.IsNullOrEmpty(job.ResponsibleContact.Mobile))
                        {
                            textTo = job.ResponsibleContact.Mobile;
                        }
                    }
                    else if (baseObject is TQuote)
                    {
                        var quote = baseObject as TQuote;
                        if (quote.ResponsibleUserObject != null && !string.IsNullOrEmpty(quote.ResponsibleUserObject.Mobile))
                        {
                            textTo = quote.ResponsibleUserObject.Mobile;
                        }
                    }
                    else if (baseObject is TSalesOrder)
                    {
                        var salesOrder = baseObject as TSalesOrder;
                        if (salesOrder.ResponsibleContact != null && !string.IsNullOrEmpty(salesOrder.ResponsibleContact.Mobile))
                        {
                            textTo = salesOrder.ResponsibleContact.Mobile;
                        }
                    }

                    if (!string.IsNullOrEmpty(textTo))
                    {
                        var fromNumber = Settings.TextMessage.FromNumber;
                        var message = TTagReplacement.FindAndReplaceTags(baseObject, propertyAction.MessagePlainText);
                        new TMessageQueue(eMessageTransport.SMS, textTo, fromNumber, message, "Garrora4 Property Change", false);
                        Settings.TextMessage.LastMessageSentTo = textTo;
                    }
                }
            }
            else if (actionRecipient.GroupID > 0) // group
            {
                TGroup group = null;

                try
                {
                    // The group is read with Any_USE_WITH_CARE. A missing record leaves group null
                    // and the send ends quietly, and the same happens for archived, deleted or
                    // empty groups.
                    group = new TGroup(actionRecipient.GroupID, TBase.eReadOptions.Any_USE_WITH_CARE);
                }
                catch (RecordNotFoundException)
                {
                    // who cares
                }

                if (group == null || group.ArchivedOrDeleted || group.Users == null || group.Users.Count <= 0)
                {
                    return;
                }

                // Each member holder with a Mobile item gets its own SMS through SendSingleSMS.
                foreach (var item in ObjectWithContactItems(group))
                {
                    if (item.ContactItems != null)
                    {
                        var mobileContactItem = item.ContactItems.Find(o => o.ContactType == eContactMethod.Mobile);

                        if (mobileContactItem != null)
                        {
                            // The group member's contact item is passed in, and SendSingleSMS
                            // uses it unless the recipient has custom details.
                            SendSingleSMS(mobileContactItem, baseObject, propertyAction, actionRecipient);
                        }
                    }
                }
            }
            else // all else, primarily a recipient who is at a company or site
            {
                // The number is resolved inside SendSingleSMS from a site or company, custom info,
                // or the recipient's own contact item.
                SendSingleSMS(null, baseObject, propertyAction, actionRecipient);
            }
        }

        /// <summary>
        /// Resolves one number and queues the SMS. With no contact item passed in, the order is:
        /// the main company contact's first Mobile item from the site or company property, then
        /// custom contact info, then the recipient's own contact item. With a contact item passed
        /// in, custom contact info still overrides it.
        /// </summary>
        private static void SendSingleSMS(TContactItem contactItem, TBase baseObject, TPropertyAction propertyAction, TActionRecipient actionRecipient)
        {
            var recipient = "";
            var fromNumber = Settings.TextMessage.FromNumber;
            var message = TTagReplacement.FindAndReplaceTags(baseObject, propertyAction.MessagePlainText);

            if (contactItem == null)
            {
                if (!string.IsNullOrEmpty(actionRecipient.RecipientSiteOrCompany)) // include site or IfCompany.
                {
                    // If the object has no main contact, GetMainCompanyContact returns null and no
                    // contact item is found.
                    contactItem = GetMainCompanyContact(GetObjectWithContacts(baseObject, propertyAction, actionRecipient))?.ContactItems?.Find(o => o.ContactType == eContactMethod.Mobile);
                    if (contactItem != null)
                    {
                        recipient = contactItem.Value;
                    }
                }
                else if (actionRecipient.UseCustomRecipent)
                {
                    recipient = actionRecipient.RecipientCustomContactInfo;
                }
                else
                {
                    contactItem = actionRecipient.ContactItem;

                    if (contactItem != null)
                    {
                        recipient = contactItem.Value;
                    }
                }
            }
            else
            {
                if (actionRecipient.UseCustomRecipent)
                {
                    recipient = actionRecipient.RecipientCustomContactInfo;
                }
                else
                {
                    contactItem = contactItem ?? actionRecipient.ContactItem;

                    if (contactItem != null)
                    {
                        recipient = contactItem.Value;
                    }
                }
            }

            new TMessageQueue(eMessageTransport.SMS, recipient, fromNumber, message, "Garrora4 Property Change", false);
            Settings.TextMessage.LastMessageSentTo = recipient;
        }

        /// <summary>
        /// A positive GroupID sends to every user of the group and ignores the display name.
        /// Otherwise the account manager or responsible contact pseudo-names resolve to a linked
        /// user, and any other recipient uses its UserID directly. Pseudo-name targets without a
        /// linked user receive nothing.
        /// </summary>
        public static void SendInternalMessage(TBase baseObject, TPropertyAction propertyAction, TActionRecipient actionRecipient)
        {
            if (actionRecipient.GroupID > 0)
            {
                TGroup group = null;

                try
                {
                    group = new TGroup(actionRecipient.GroupID, TBase.eReadOptions.Any_USE_WITH_CARE);
                }
                catch (RecordNotFoundException)
                {
                    // no big deal
                }

                if (group == null || group.ArchivedOrDeleted || group.Users == null || group.Users.Count <= 0)
                {
                    return;
                }

                foreach (var user in group.Users)
                {
                    SendSingleInternalMessage(baseObject, user.ID, propertyAction);
                }
            }
            else if (actionRecipient.RecipientDisplayName == "** ACCOUNT MANAGER **")
            {
                if (baseObject is IHasCompany && (baseObject as IHasCompany).Company != null)
                {
                    var accountManager = (baseObject as IHasCompany).Company.AccountManager;
                    if (accountManager != null && accountManager.User != null)
                    {
                        SendSingleInternalMessage(baseObject, accountManager.User.ID, propertyAction);
                    }
                }
            }
            else if (actionRecipient.RecipientDisplayName == "** RESPONSIBLE CONTACT **")
            {
                // The responsible contact is taken by type: jobs and sales orders via
                // ResponsibleContact, quotes via ResponsibleUserObject. Other types receive
                // nothing.
                if (baseObject is TJob)
                {
                    if ((baseObject as TJob).ResponsibleContact != null && (baseObject as TJob).ResponsibleContact.User != null)
                    {
                        SendSingleInternalMessage(baseObject, (baseObject as TJob).ResponsibleContact.User.ID, propertyAction);
                    }
                }
                else if (baseObject is TSalesOrder)
                {
                    if ((baseObject as TSalesOrder).ResponsibleContact != null && (baseObject as TSalesOrder).ResponsibleContact.User != null)
                    {
                        SendSingleInternalMessage(baseObject, (baseObject as TSalesOrder).ResponsibleContact.User.ID, propertyAction);
                    }
                }
                else if (baseObject is TQuote)
                {
                    if ((baseObject as TQuote).ResponsibleUserObject != null && (baseObject as TQuote).ResponsibleUserObject.User != null)
                    {
                        SendSingleInternalMessage(baseObject, (baseObject as TQuote).ResponsibleUserObject.User.ID, propertyAction);
                    }
                }
            }
            else
            {
                SendSingleInternalMessage(baseObject, actionRecipient.UserID, propertyAction);
            }
        }

        /// <summary>
        /// Creates an internal property-change notification for one user with the tag-rendered
        /// plain-text message and the triggering object's ID and table name.
        /// TMessageQueue.GetInternal is then called after each one.
        /// </summary>
        private static void SendSingleInternalMessage(TBase baseObject, int userID, TPropertyAction propertyAction)
        {
            var message = new TMessageQueue(eInternalMessageType.PropertyChangeNotification,
                "",
                userID,
                TTagReplacement.FindAndReplaceTags(baseObject, propertyAction.MessagePlainText),
                baseObject.ID,
                baseObject._databaseTableName,
                false
            );

            TMessageQueue.GetInternal();
        }
    }
}
