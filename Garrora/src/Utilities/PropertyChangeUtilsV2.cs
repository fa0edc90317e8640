namespace Garrora.Utilities
{
    using Garrora.Attributes;
    using Garrora.Data;
    using Garrora.Interfaces;
    using Garrora.Messaging;
    using Garrora.Search;
    using Garrora.TagReplacement;
    using Core.Exceptions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using static Garrora.TConst;
    using static GarroraReportOptions;

    /// <summary>
    /// Holds no mutable static state; everything a call changes lives on the TBase objects passed
    /// in, on the settings objects, or in the message queue and call records it constructs.
    /// </summary>
    public static class PropertyChangeUtilsV2
    {

        
        /// <summary>
        /// Entry point for one save of an object. Does nothing unless baseObject is non-null and
        /// the dictionary has at least one entry. When additionalObject is given it is the
        /// classification link, action list or action list item whose change is being reported, and
        /// it redirects type resolution and value formatting to that object. Each candidate rule is
        /// evaluated on its own, so one changed property can fire several rules.
        /// </summary>
        public static void CheckPropertyChangeV2(TBase baseObject, Dictionary<string, TPropertyValueContainer> baseDictionary, TBase additionalObject = null)
        {
            if((baseDictionary != null) && (baseDictionary.Count > 0 ) && baseObject != null)
            { 
                foreach (string property in baseDictionary.Keys)
                {
                    // Only entries whose OldValue and NewValue differ under != are processed;
                    // unchanged entries fire nothing, even for rules with no criteria.
                    if(baseDictionary[property].OldValue != baseDictionary[property].NewValue)
                    {
                        // The class name starts as the base object's type name with its first
                        // character removed, passed through SplitByUpper; for a type named TJob
                        // the text given to SplitByUpper is "Job". GetType below may replace it
                        // with a friendly, custom or action-list name.
                        var classname = PropetyChangeUtils.SplitByUpper(baseObject.GetType().Name.Remove(0, 1));
                        string propertyName = property;
                        // GetType can rewrite both classname and propertyName into the key that
                        // rules are stored under, such as a root classification description or a
                        // pipe-joined action list path. A null result means the property is not
                        // tracked (for example IsDraft), and the property is skipped.
                        Type type = GetType(baseObject, property, ref classname, ref propertyName, additionalObject);
                        if (type == null) continue;
                        // Candidate rules are loaded by the rewritten property name, class name
                        // and type; everything below only narrows this list.
                        var propertyChanges = TPropertyChange.GetListV2(propertyName, classname, type);
                        var correctPropertyChanges = new List<PropertyChangeToFireWrapper>();
                        // With no candidates the list stays empty rather than null, so the block
                        // below still runs but its loop does nothing. A null from
                        // GetCorrectPropertyChange means the changed property's type could not be
                        // determined, and the property is skipped.
                        if (propertyChanges.Count > 0)
                            correctPropertyChanges = GetCorrectPropertyChange(baseDictionary[property].NewValue, propertyChanges, property, baseObject, additionalObject);
                            // A null new value fires nothing, not even HAS_CHANGED rules, because
                            // the checks below unbox, parse or format NewValue.
                            if ((correctPropertyChanges != null) && (baseDictionary[property].NewValue!= null))
                            {
                                foreach (PropertyChangeToFireWrapper pc in correctPropertyChanges)
                                {
                                    // The rule's BaseObject friendly name is resolved to the type
                                    // wrapper whose BaseType and Context drive the attribute
                                    // lookups in ProcessValueStrings.
                                    var typeWrapper = PCNModules.ResolveByFriendlyName(pc.PropertyChange .BaseObject);
                                    // Display strings are recomputed for each rule before its
                                    // checks, because the HAS_CHANGED and
                                    // HAS_INCREASED/HAS_DECREASED checks below compare
                                    // baseObject.OldPCNValue and NewPCNValue, and the rule's type
                                    // wrapper can change how the values are formatted.
                                    ProcessValueStrings(baseObject, baseDictionary, property, additionalObject, typeWrapper);
                                    // Wrappers with RequiresAdditionalCheck false were already
                                    // tested by CheckProperty inside GetCorrectPropertyChange, so
                                    // the else branch notifies them directly.
                                    if (pc.RequiresAdditionalCheck)
                                    {
                                        // HAS_CHANGED compares the formatted display strings, not
                                        // the raw values, so two raw values that format to the
                                        // same text, such as two lookups with the same
                                        // description, do not fire.
                                        if (pc.PropertyChange.Operator == eSearchOperator.HAS_CHANGED)
                                        {
                                            if (baseObject.OldPCNValue != baseObject.NewPCNValue)
                                                NotifyChange(baseObject, pc.PropertyChange);
                                        }
                                        else if ((pc.PropertyChange.Operator == eSearchOperator.HAS_INCREASED) || (pc.PropertyChange.Operator == eSearchOperator.HAS_DECREASED))
                                        {
                                            // Both display strings must parse as decimals; if
                                            // either does not, for instance "No Value", neither
                                            // operator fires. Example: OldPCNValue "10" and
                                            // NewPCNValue "12.5" give 12.5 > 10, which fires
                                            // HAS_INCREASED and not HAS_DECREASED.
                                            if (decimal.TryParse(baseObject.OldPCNValue, out decimal oldValue) && decimal.TryParse(baseObject.NewPCNValue, out decimal newValue))
                                            {
                                                if ((pc.PropertyChange.Operator == eSearchOperator.HAS_INCREASED) && (newValue > oldValue))
                                                    NotifyChange(baseObject, pc.PropertyChange);
                                                else if ((pc.PropertyChange.Operator == eSearchOperator.HAS_DECREASED) && (newValue < oldValue))
                                                    NotifyChange(baseObject, pc.PropertyChange);
                                            }
                                        }
                                        else if (pc.PropertyChange.PropertyType == typeof(TClassification) && pc.PropertyChange.RootClassification != null)
                                        {
                                            // Free and FreeMulti classifications hold typed user
                                            // values, so the new value is compared with the rule's
                                            // operator using the classification's free type; other
                                            // classification types are compared by classification
                                            // ID.
                                            if (pc.PropertyChange.RootClassification.ClassificationType == eClassificationType.Free || pc.PropertyChange.RootClassification.ClassificationType == eClassificationType.FreeMulti)
                                            {    
                                                CheckProperty(baseDictionary[property].NewValue, pc.PropertyChange.RootClassification.GetTypeFromFreeType(),
                                                    baseObject, pc.PropertyChange, (au) =>
                                                    {
                                                        NotifyChange(baseObject, pc.PropertyChange);
                                                    });
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    // The new value must unbox to int; any other boxed
                                                    // type throws InvalidCastException, which is
                                                    // rethrown as an Exception carrying the property,
                                                    // object, rule ID, classification type and value
                                                    // type for diagnosis.
                                                    CheckClassification((int)baseDictionary[property].NewValue, baseObject, pc.PropertyChange);
                                                }
                                                catch (InvalidCastException ex)
                                                {
                                                    throw new Exception($"CheckPropertyChange propertyName: {property}, baseObject: {baseObject.ToString()}, propertyChangeID: {pc.PropertyChange.ID}, c_type: {pc.PropertyChange.RootClassification.ClassificationType}, val_type: {baseDictionary[property].NewValue?.GetType()}, newValue: {baseDictionary[property].NewValue}",ex);
                                                }
                                            }
                                        }
                                        else if (pc.PropertyChange.PropertyType == typeof(TActionList))
                                        {
                                            // TActionList rules compare a completion figure with
                                            // the rule's target text; see CheckActionListComplete.
                                            CheckActionListComplete(baseDictionary[property].NewValue, baseObject, pc.PropertyChange);  
                                        }
                                        else if (pc.PropertyChange.PropertyType == typeof(TActionListItem) && additionalObject is TActionListItem)
                                        {
                                            // Action list item rules need the item itself to
                                            // compare answer links or its Complete flag, so this
                                            // branch also requires additionalObject to be a
                                            // TActionListItem; otherwise the generic comparison
                                            // below is used.
                                            TActionListItem alItem = (TActionListItem)additionalObject;
                                            CheckActionListItem(baseDictionary[property].NewValue, property, baseObject, pc.PropertyChange, alItem);
                                        }
                                        else
                                        {
                                            // All remaining types use the generic operator
                                            // comparison against the rule's UserValue and
                                            // UserValue2; the callback runs only when the
                                            // comparison holds.
                                            CheckProperty(baseDictionary[property].NewValue, pc.PropertyChange.PropertyType, baseObject, pc.PropertyChange, (au) =>
                                            {
                                                NotifyChange(baseObject, pc.PropertyChange);
                                            });
                                        }
                                    }
                                    else
                                        NotifyChange(baseObject, pc.PropertyChange);
                                }
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Sets baseObject.OldPCNValue and NewPCNValue to display strings for one property's old
        /// and new values. The property is read from additionalObject when one is given, otherwise
        /// from baseObject, and its type starts as the rule's BaseType. A null value shows as "No
        /// Value". A lookup attribute swaps numeric IDs for a descriptive property of the
        /// referenced record, and the chosen display format then shapes dates, money and
        /// percentages.
        /// </summary>
        private static void ProcessValueStrings(TBase baseObject, Dictionary<string, TPropertyValueContainer> baseDictionary, string propertyName, TBase additionalObject, PCNTypeWrapper pcnTypeWrapper)
        {
            var obj = baseObject;
            var type = pcnTypeWrapper.BaseType;
            PCNLookUpValueAttribute lookUpValueAttribute = null;
            
            // Local copies are used so that lookups can substitute descriptions without touching
            // the dictionary entry.
            var oldValue = baseDictionary[propertyName].OldValue;
            var newValue = baseDictionary[propertyName].NewValue;
            
            // These defaults remain whenever a display-format case below does not match the
            // value's runtime type.
            var oldPCNValue = oldValue?.ToString() ?? "No Value";
            var newPCNValue = newValue?.ToString() ?? "No Value";
            
            var displayFormat = eDisplayFormat.None;
            
            if (additionalObject != null)
            {
                // For a classification link the value type comes from its classification:
                // TClassification values are looked up by their Description, and free
                // classifications take a display format from their free type and numeric format.
                if (additionalObject is TClassificationLink)
                {
                    var tCLink = (TClassificationLink)additionalObject;
                    var tClass = tCLink.Classification;
                    type = PropetyChangeUtils.GetPropertyType(tClass);

                    if (type == typeof(TClassification))
                    {
                        lookUpValueAttribute = new PCNLookUpValueAttribute
                        {
                            ValueLookUpPropertyType = type,
                            ValueLookUpPropertyName = "Description",
                        };
                    }

                    else if (tClass.ClassificationType == eClassificationType.Free || tClass.ClassificationType == eClassificationType.FreeMulti)
                    {
                        switch (tClass.FreeType)
                        {
                            case eClassificationFreeType.Number:

                                // Currency maps to Money, Decimal to Decimal2 and WholeNumber to
                                // None; any other numeric format leaves displayFormat at None.
                                switch (tClass.FreeNumericFormat)
                                {
                                    case eClassificationFreeNumberFormat.Currency:
                                        displayFormat = eDisplayFormat.Money;
                                        break;
                                    case eClassificationFreeNumberFormat.Decimal:
                                        displayFormat = eDisplayFormat.Decimal2;
                                        break;
                                    case eClassificationFreeNumberFormat.WholeNumber:
                                        displayFormat = eDisplayFormat.None;
                                        break;
                                }
                                break;
                            case eClassificationFreeType.DateTime:
                                displayFormat = eDisplayFormat.DateAndTime;
                                break;
                            default:
                                displayFormat = eDisplayFormat.None;
                                break;
                        }
                    }
                }
                else if (additionalObject is TActionListItem)
                {
                    type = typeof(TActionListItem);
                }
                else if (additionalObject is TActionList)
                {
                    type = typeof(TActionList);
                }

                // From here the attributes and values are read from the additional object rather
                // than the base object.
                obj = additionalObject;
            }
            
            // For every type except TClassification, the PCNLookUpValueAttribute and display
            // format are read again from the property's attributes, replacing any format chosen
            // from a free classification above. The format comes from the PCNPropertyAttribute
            // matching the wrapper's context and defaults to None.
            if (type != typeof(TClassification))
            {
                // GetProperty returns null when the type has no public property of this name, and
                // then no lookup attribute is taken.
                var pi = type.GetProperty(propertyName);

                if (pi != null)
                    lookUpValueAttribute = (PCNLookUpValueAttribute)Attribute.GetCustomAttribute(pi, typeof(PCNLookUpValueAttribute));

                displayFormat = GetPCNAttributesFromNameAndObject(propertyName, obj, pcnTypeWrapper.Context)?.DisplayFormat ?? eDisplayFormat.None;

            }

            // we need to see of the property has any look-up attributes
            if ((lookUpValueAttribute != null) && (!string.IsNullOrEmpty(lookUpValueAttribute.ValueLookUpPropertyName)) && (lookUpValueAttribute.ValueLookUpPropertyType != null))
            {
                // The values are unboxed as int record IDs; a null or non-int value throws here,
                // and the catch below leaves the raw values and their default strings in place.
                try
                {

                    // get property info 
                    var lookUpValuePI = lookUpValueAttribute.ValueLookUpPropertyType.GetProperty(lookUpValueAttribute.ValueLookUpPropertyName);

                    // setup properties
                    var oldLookUpID = (int)baseDictionary[propertyName].OldValue;
                    var newLookUpID = (int)baseDictionary[propertyName].NewValue;

                    // if the look up type is Address we need to get the current version of the group otherwise the record will no longer exist.
                    if (lookUpValueAttribute.ValueLookUpPropertyType == typeof(TAddress))
                    {
                        oldLookUpID = TAddress.GetCurrentVersionIDFromGrouping(TAddress.DatabaseTableName, oldLookUpID);
                        newLookUpID = TAddress.GetCurrentVersionIDFromGrouping(TAddress.DatabaseTableName, newLookUpID);
                    }

                    // get new and old look up objects
                    var oldLookUpObject = (TBase)Activator.CreateInstance(lookUpValueAttribute.ValueLookUpPropertyType, oldLookUpID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    // Each lookup type must have a constructor taking an int ID and read options;
                    // a missing record or constructor throws and is caught below, keeping the raw
                    // values.
                    var newLookUpObject = (TBase)Activator.CreateInstance(lookUpValueAttribute.ValueLookUpPropertyType, newLookUpID, TBase.eReadOptions.Any_USE_WITH_CARE);

                    // if valid property info is returned then we use it to get the new object's look up value
                    if (lookUpValuePI != null && oldValue != null && newValue != null)
                    {
                        // Both values are replaced only when the property info was found and
                        // neither original value was null.
                        oldValue = lookUpValuePI.GetValue(oldLookUpObject);
                        newValue = lookUpValuePI.GetValue(newLookUpObject);

                    }
                }
                catch (Exception)
                {
                    //ignore this exception as we don't care if we dont have a PCN Value saved
                }
            }

            //Convert PCN old and new values to display String
            switch (displayFormat)
            {
                // Money formats apply only to decimal values, using the default currency's display
                // format string; a value of another type keeps its plain ToString text.
                case eDisplayFormat.Money:
                case eDisplayFormat.MoneyObjectCurrency:
                    {
                        if (oldValue is decimal)
                        {
                            var value = (decimal)oldValue;
                            oldPCNValue = value.ToString(TCurrency.DefaultCurrency.DisplayFormat);
                        }
                        if (newValue is decimal)
                        {
                            newPCNValue = ((decimal)newValue).ToString(TCurrency.DefaultCurrency.DisplayFormat);
                        }
                    }
                    break;
                
                case eDisplayFormat.Percent:
                    // Percent puts the sign before the number: a value of 15 becomes "%15". A null
                    // value keeps "No Value".
                    oldPCNValue = oldValue == null ? oldPCNValue : $@"%{oldValue.ToString()}";
                    newPCNValue = newValue == null ? newPCNValue : $@"%{newValue.ToString()}";
                    break;
                
                case eDisplayFormat.DateAndTime:
                    {
                        // The standard format "g" gives the short date and short time of the
                        // current culture, without seconds.
                        if (oldValue is DateTime) 
                        {
                            DateTime dateTime = (DateTime)oldValue;
                            oldPCNValue = dateTime.ToString("g");
                        }
                        if (newValue is DateTime)
                        {
                            DateTime dateTime = (DateTime)newValue;
                            newPCNValue = dateTime.ToString("g");
                        }
                    }
                    break;
                
                case eDisplayFormat.DateAndTimeSeconds:
                    {
                        if (oldValue is DateTime)
                        {
                            DateTime dateTime = (DateTime)oldValue;
                            // The standard format "G" gives the short date and long time, so
                            // seconds are included.
                            oldPCNValue = dateTime.ToString("G");
                        }
                        if (newValue is DateTime)
                        {
                            DateTime dateTime = (DateTime)newValue;
                            newPCNValue = dateTime.ToString("G");
                        }
                    }
                    break;
                
                case eDisplayFormat.DateOnly:
                    {
                        if (oldValue is DateTime)
                        {
                            DateTime dateTime = (DateTime)oldValue;
                            // The standard format "d" gives the short date only.
                            oldPCNValue = dateTime.ToString("d");
                        }
                        if (newValue is DateTime)
                        {
                            DateTime dateTime = (DateTime)newValue;
                            newPCNValue = dateTime.ToString("d");
                        }
                    }
                    break;
                
                case eDisplayFormat.TimeOnly:
                    {
                        if (oldValue is DateTime)
                        {
                            DateTime dateTime = (DateTime)oldValue;
                            // The standard format "t" gives the short time only.
                            oldPCNValue = dateTime.ToString("t");
                        }
                        if (newValue is DateTime)
                        {
                            DateTime dateTime = (DateTime)newValue;
                            newPCNValue = dateTime.ToString("t");
                        }
                    }
                    break;
                case eDisplayFormat.TimeSpan:
                    {
                        if (oldValue is DateTime)
                        {
                            DateTime dateTime = (DateTime)oldValue;
                            // TimeSpan keeps only the time of day of a DateTime, so half past two
                            // in the afternoon on any day becomes "14:30:00".
                            oldPCNValue = dateTime.TimeOfDay.ToString();
                        }
                        if (newValue is DateTime)
                        {
                            DateTime dateTime = (DateTime)newValue;
                            newPCNValue = dateTime.TimeOfDay.ToString();
                        }
                    }
                    break;
                default:
                    {
                        // The default case applies ToString again so that descriptions substituted
                        // by a lookup replace the earlier raw-ID strings.
                        oldPCNValue = oldValue?.ToString() ?? "No Value";
                        newPCNValue = newValue?.ToString() ?? "No Value";
                    }
                    break;
            }
            
            // These two properties are the shared state that CheckPropertyChangeV2 reads straight
            // after this call for its HAS_CHANGED and HAS_INCREASED/HAS_DECREASED checks.
            baseObject.OldPCNValue = oldPCNValue;
            baseObject.NewPCNValue = newPCNValue;
        }
        /// <summary>
        /// Narrows candidate rules to those that apply to this change and wraps each with whether
        /// further checks are needed. The changed property's type comes from the additional object
        /// when it is a classification link, action list item or action list, otherwise from the
        /// property's PCNPropertyAttribute on baseObject. Returns null when that type cannot be
        /// determined, which makes the caller skip the property.
        /// </summary>
        private static List<PropertyChangeToFireWrapper> GetCorrectPropertyChange(object target, List<TPropertyChange> propertyChanges, string propertyName, TBase baseObject, TBase additionalObject = null)
        {
            var correctPropertyChanges = new List<PropertyChangeToFireWrapper>();
            
            Type propertyType = null;
           
            if (additionalObject is TClassificationLink)
            {
                propertyType = PropetyChangeUtils.GetPropertyType(((TClassificationLink)additionalObject).Classification);
            }
            else if (additionalObject is TActionListItem)
            {
                propertyType = typeof(TActionListItem);
            }
            else if(additionalObject is TActionList)
            {
                propertyType = typeof(TActionList);
            }
            else
            {
                 propertyType = GetPropertyTypeFromNameAndObject(propertyName, baseObject);
            }


            if (propertyType == null)
            {
                return null;
            }

            foreach(TPropertyChange propertyChange in propertyChanges) // go though all property changes that match the base object and property name
            {
                // A rule typed as TClassification is compared by the specific type of the link's
                // classification, which requires additionalObject to be a TClassificationLink at
                // this point.
                Type propertyChangeType = propertyChange.PropertyType;

                if (propertyChangeType == typeof(TClassification))
                {
                    propertyChangeType = PropetyChangeUtils.GetPropertyType(((TClassificationLink)additionalObject).Classification);
                }

                // Rules whose type differs from the changed property's type are dropped without
                // further checks.
                if (propertyChangeType == propertyType) // check to see the property change type matches the property type that is updated
                {
                    if (propertyType.Equals(typeof(TClassification)))
                    {
                        TClassificationLink thisClassificationLink = additionalObject as TClassificationLink;
                        if (thisClassificationLink != null) // classification link is not null
                        {
                            // Single-parent and multi classifications match by IDs; other
                            // classification types fall to the operator comparison in the else
                            // branch.
                            if((propertyChange.RootClassification.ClassificationType == eClassificationType.SingleParent) || (propertyChange.RootClassification.ClassificationType == eClassificationType.Multi)) // single or multi parent classifications
                            {
                                // The rule applies when it names either the linked classification
                                // or that classification's parent.
                                if ((propertyChange.ClassificationID == thisClassificationLink.ClassificationID) || (propertyChange.ClassificationID == thisClassificationLink?.ParentClassification?.ID)) // check correct classification is being tested against
                                {
                                    if (!int.TryParse(target.ToString(), out var targetClassificationID)) continue; // if cannot parse to ID then we cannot check agasint it so just continue
                                    // Example: rules with ClassificationToID 7 and then 0, target
                                    // "7". The first matches and is added; the second is a
                                    // wildcard but is skipped because the list is no longer empty.
                                    // In the reverse order both are added, since the wildcard is
                                    // taken while the list is still empty.
                                    if (propertyChange.ClassificationToID == targetClassificationID) // check to see if classification matches
                                    {
                                        correctPropertyChanges.Add(new PropertyChangeToFireWrapper(propertyChange, true));
                                    }
                                    else if (correctPropertyChanges != null && correctPropertyChanges.Count <= 0)
                                    {
                                        // Targets of 0 and -1 act as "any classification",
                                        // accepted only while nothing has yet been collected in
                                        // this call.
                                        if(propertyChange.ClassificationToID == 0 || propertyChange.ClassificationToID == -1)
                                        {
                                            correctPropertyChanges.Add(new PropertyChangeToFireWrapper(propertyChange, true));
                                        }
                                     }
                                }
                            }
                            else
                            {
                                // Non-ID classification rules are added only when the comparison
                                // holds, but are still marked for additional checks, so
                                // CheckPropertyChangeV2 evaluates them a second time.
                                CheckProperty(target, propertyType, baseObject, propertyChange, (thisPropertyChange) =>
                                {
                                    correctPropertyChanges.Add(new PropertyChangeToFireWrapper(thisPropertyChange, true));
                                });
                            }
                        }
                    }
                    else if (propertyType == typeof(TActionListItem) && additionalObject is TActionListItem) // need additional checks for action lists
                    {
                        TActionListItem thisActionListItem = additionalObject as TActionListItem;
                        if (thisActionListItem != null) // additional object action list item is not null
                        {
                            // A RecordNotFoundException while reading linked records drops only
                            // this rule; the loop continues with the next candidate.
                            try
                            {
                                if (propertyChange.TargetToActionListAnswerLinkID > 0) // property change is linked to an answer
                                {
                                    if (propertyChange.Operator == eSearchOperator.HAS_CHANGED || propertyChange.Operator == eSearchOperator.HAS_INCREASED || propertyChange.Operator == eSearchOperator.HAS_DECREASED) //if property change is has changed operator then only the answer link has to be the same
                                    {
                                        if (propertyChange.TargetToActionListAnswerLinkID == thisActionListItem.AnswerLinkItemID)
                                        {
                                            correctPropertyChanges.Add(new PropertyChangeToFireWrapper(propertyChange, true));
                                            // The continue stops the same rule being added a
                                            // second time by the stricter check below, which it
                                            // would also pass when the question links match.
                                            continue;
                                        }
                                    }

                                    // property must have the same answer and action list question link id
                                    if (propertyChange.TargetToActionListAnswerLinkID == thisActionListItem.AnswerLinkItemID && propertyChange.ActionListQuestionLinkID == thisActionListItem.LinkItemID)
                                    {
                                        correctPropertyChanges.Add(new PropertyChangeToFireWrapper(propertyChange, true));
                                    }
                                }
                                else if (propertyChange.ActionListQuestionLinkID > 0) // property change is linked to a question only
                                {
                                    if (propertyChange.ActionListQuestionLinkID == thisActionListItem.LinkItemID)
                                    {
                                        correctPropertyChanges.Add(new PropertyChangeToFireWrapper(propertyChange, true));
                                    }

                                    // OLD ACTION LISTS
                                    else if (thisActionListItem.LinkItemID <= 0 && thisActionListItem.TemplateID > 0) // old action list item could be null so make into link
                                    {
                                        // try and get link
                                        try
                                        { 
                                            if(thisActionListItem.ParentObject is TActionList thisActionList)
                                            {
                                                // For an item with no link ID, a link record is read
                                                // from the list's template, the item's template and
                                                // the item's order; its ID is compared with the
                                                // rule's question link, and a missing record is
                                                // ignored.
                                                var thisQuestionLink = new TActionListItemLink(thisActionList.TemplateID, thisActionListItem.TemplateID, thisActionListItem.Order, false).ID;
                                                if(thisQuestionLink > 0 && propertyChange.ActionListQuestionLinkID == thisQuestionLink)
                                                {
                                                    correctPropertyChanges.Add(new PropertyChangeToFireWrapper(propertyChange, true));
                                                }
                                            }
                                        }
                                        catch (RecordNotFoundException)
                                        {
                                            //Best efforts already failed, record does not exist, do nothing
                                        }
                                    }
                                }
                            }
                            catch (RecordNotFoundException)
                            {
                                //Record does not exist, do nothing
                            }
                        }
                    }
                    else if (propertyType == typeof(TActionList) && additionalObject is TActionList) // need additional checks for action lists
                    {
                        TActionList thisActionList = additionalObject as TActionList;
                        if (thisActionList != null) // additional object action list is not null
                        {
                            if (propertyChange.ActionListTemplateID == thisActionList.TemplateID) // property change must have the same action list template
                            {
                                correctPropertyChanges.Add(new PropertyChangeToFireWrapper(propertyChange, true));
                            }                         
                        }
                    }
                    else
                    {
                        // Change operators need the before-and-after comparison, so they are added
                        // for checking in CheckPropertyChangeV2; value operators are tested now
                        // against the new value and added without further checks.
                        if(propertyChange.Operator == eSearchOperator.HAS_CHANGED || propertyChange.Operator == eSearchOperator.HAS_INCREASED || propertyChange.Operator == eSearchOperator.HAS_DECREASED)
                        {
                            correctPropertyChanges.Add(new PropertyChangeToFireWrapper(propertyChange, true));
                        }
                        else
                        {
                            CheckProperty(target, propertyType, baseObject, propertyChange, (thisPropertyChange) =>
                            {
                                correctPropertyChanges.Add(new PropertyChangeToFireWrapper(thisPropertyChange, false));
                            });
                        }
                    }

                }
            }

            return correctPropertyChanges;
        }

        /// <summary>
        /// Runs action with the rule when the target meets the rule's operator against its
        /// UserValue and UserValue2; otherwise does nothing.
        /// </summary>
        public static void CheckProperty(object target, Type propertyType, TBase baseObject, TPropertyChange item, Action<TPropertyChange> action)
        {
            if (CheckProperty(target, propertyType, baseObject, item.Operator, item.UserValue, item.UserValue2))
            {
                action(item);
            }
        }

        /// <summary>
        /// Compares a value with one or two user-entered values under a search operator, branching
        /// on propertyType: DateTime or DateTime?, bool, int or decimal, List of int, and
        /// everything else as text with enums compared by name. Returns false for any operator a
        /// branch does not handle. Every branch that reads value1 calls ToString on it, so value1
        /// must be non-null there.
        /// </summary>
        public static bool CheckProperty(object target, Type propertyType, TBase baseObject, eSearchOperator _operator, object value1, object value2)
        {
            bool propertyMeetsCondition = false;

            if (propertyType.Equals(typeof(DateTime)) || (propertyType.Equals(typeof(DateTime?))))
            {
                DateTime dt;
                // For DateTime? the target and user values are unwrapped with .Value; for DateTime
                // they are unboxed directly.
                if (propertyType.Equals(typeof(DateTime?)))
                {
                    // A null DateTime? target meets no condition. If value1 is a null DateTime?,
                    // .Value throws InvalidOperationException. A null target of a non-nullable
                    // DateTime throws on unboxing.
                    if (target == null) return propertyMeetsCondition;
                    dt = ((DateTime?)target).Value;
                }
                else if (propertyType.Equals(typeof(DateTime)))
                {
                    dt = (DateTime)target;
                }
                else
                {
                    DateTime.TryParse(target.ToString(), out dt);
                }

                DateTime dt1;
                if (propertyType.Equals(typeof(DateTime?)))
                {
                    dt1 = ((DateTime?)value1).Value;
                }
                else if (propertyType.Equals(typeof(DateTime)))
                {
                    dt1 = (DateTime)value1;
                }
                else
                {
                    DateTime.TryParse(value1.ToString(), out dt1);
                }

                // Dates compare by full DateTime value including the time part; BETWEEN is
                // inclusive at both ends and is the only date operator that reads value2.
                switch (_operator)
                {
                    case eSearchOperator.EQUALS:
                        if (dt == dt1)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                    case eSearchOperator.NOT_EQUALS:
                        if (dt != dt1)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                    case eSearchOperator.MORE_THAN:
                        if (dt > dt1)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                    case eSearchOperator.LESS_THAN:
                        if (dt < dt1)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                    case eSearchOperator.BETWEEN:
                        DateTime dt2;
                        if (propertyType.Equals(typeof(DateTime?)))
                        {
                            dt2 = ((DateTime?)value2).Value;
                        }
                        else if (propertyType.Equals(typeof(DateTime)))
                        {
                            dt2 = (DateTime)value2;
                        }
                        else
                        {
                            DateTime.TryParse(value2.ToString(), out dt2);
                        }

                        if (dt >= dt1 && dt <= dt2)
                        {
                            propertyMeetsCondition = true;
                        }

                        break;
                    case eSearchOperator.MORE_THAN_EQUAL_TO:
                        if (dt >= dt1)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                    case eSearchOperator.LESS_THAN_EQUAL_TO:
                        if (dt <= dt1)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                }
            }
            else if (propertyType.Equals(typeof(bool)))
            {
                // The target must be a boxed bool. The comparison is on text and case-sensitive: a
                // user value "True" matches a true target, while "true" matches neither EQUALS
                // nor... wait
                bool boolVal = (bool)target;

                switch (_operator)
                {
                    case eSearchOperator.EQUALS:
                        if (!string.IsNullOrEmpty(value1.ToString()) && value1.ToString() == boolVal.ToString())
                        {
                            propertyMeetsCondition = true;
                        }
                        break;

                    case eSearchOperator.NOT_EQUALS:
                        if (!string.IsNullOrEmpty(value1.ToString()) && value1.ToString() != boolVal.ToString())
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                }

            }
            else if (propertyType.Equals(typeof(int)) || propertyType.Equals(typeof(decimal)))
            {
                // Int and decimal targets are both compared as decimals. An unparsable target
                // returns false; an unparsable value1 becomes 0. Example: target 12 with value1
                // "10" under MORE_THAN gives 12 > 10, true; value1 "abc" under EQUALS is true only
                // for a target of 0.
                if (!decimal.TryParse(target.ToString(), out decimal intVal))
                {
                    return propertyMeetsCondition;
                }

                decimal.TryParse(value1.ToString(), out decimal value1Int);

                switch (_operator)
                {
                    case eSearchOperator.EQUALS:
                        if (intVal == value1Int)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                    case eSearchOperator.NOT_EQUALS:
                        if (intVal != value1Int)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                    case eSearchOperator.MORE_THAN:
                        if (intVal > value1Int)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                    case eSearchOperator.LESS_THAN:
                        if (intVal < value1Int)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                    // BETWEEN is inclusive: target 10 with "5" and "10" is true. An unparsable
                    // value2 becomes 0, so BETWEEN can then hold only for targets from value1 up
                    // to 0.
                    case eSearchOperator.BETWEEN:
                        decimal.TryParse(value2.ToString(), out decimal value2Int);

                        if ((intVal >= value1Int) && (intVal <= value2Int))
                        {
                            propertyMeetsCondition = true;
                        }

                        break;
                    case eSearchOperator.MORE_THAN_EQUAL_TO:
                        if (intVal >= value1Int)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                    case eSearchOperator.LESS_THAN_EQUAL_TO:
                        if (intVal <= value1Int)
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                }
            }
            else if (propertyType.Equals(typeof(List<int>)))
            {
                // The operator is ignored here: the result is true when the target list contains
                // value1 parsed as an int, for example a list of 3 and 8 with value1 "8".
                if (target is List<int> values && int.TryParse(value1.ToString(), out var value1Int))
                {
                    if (values.Contains(value1Int))
                    {
                        propertyMeetsCondition = true;
                    }
                }
            }
            else // this will be a string value
            {
                var thisValue = target.ToString();

                // Enum targets are parsed by name or numeric text and then shown by name, so a
                // stored number and its defined name compare alike.
                if (propertyType.IsSubclassOf(typeof(Enum)))
                {
                    thisValue = ((Enum)Enum.Parse(propertyType, target.ToString())).ToString();
                }

                switch (_operator)
                {
                    case eSearchOperator.EQUALS:
                        // EQUALS and NOT_EQUALS ignore case; an empty value1 makes both false.
                        if (!string.IsNullOrEmpty(value1.ToString()) && value1.ToString().Equals(thisValue, StringComparison.OrdinalIgnoreCase))
                        {
                            propertyMeetsCondition = true;
                        }
                        break;

                    case eSearchOperator.NOT_EQUALS:
                        if (!string.IsNullOrEmpty(value1.ToString()) && !value1.ToString().Equals(thisValue, StringComparison.OrdinalIgnoreCase))
                        {
                            propertyMeetsCondition = true;
                        }
                        break;

                    // LIKE is true when the user's value contains the target text, ordinal and
                    // case-sensitive: value1 "Open Closed" with target "Closed" is true, while
                    // value1 "Closed" with target "Closed Late" is false.
                    case eSearchOperator.LIKE:
                        if (!string.IsNullOrEmpty(value1.ToString()) && value1.ToString().Contains(thisValue))
                        {
                            propertyMeetsCondition = true;
                        }
                        break;

                    case eSearchOperator.NOT_LIKE:
                        if (!string.IsNullOrEmpty(value1.ToString()) && !value1.ToString().Contains(thisValue))
                        {
                            propertyMeetsCondition = true;
                        }
                        break;
                }
            }

            return propertyMeetsCondition;
        }


        /// <summary>
        /// Evaluates a rule's criteria group against an object. _level starts at -1 and is raised
        /// on entry, so only the outermost call, at level 0, wraps the group with the hidden lookup
        /// criterion for custom PCN types, ANDed ahead of the rule's own criteria. Nested groups
        /// recurse with the raised level; sub-type items are evaluated against the object held in
        /// the named property and fail when that value is not a TBase.
        /// </summary>
        private static bool PropertyMeetsCondition(TBase baseObject, TPropertyCriteriaGroup thisCondition, int _level = -1)
        {
            _level++;
            bool propertyMeetsCondition = false;

            TPropertyCriteriaGroup thisPropertyGroup = thisCondition;
            

            if (_level == 0)
            {
                if (baseObject is IIsCustomPCNType hiddenCondition)
                {
                    TPropertyCriteriaGroup csHiddenConditionItem = HiddenCondition(hiddenCondition);
                    if (csHiddenConditionItem != null)
                    {
                        thisPropertyGroup = new TPropertyCriteriaGroup(eSearchLogicOperator.AND)
                        {
                            Items =
                            {
                                csHiddenConditionItem,
                                thisCondition
                            }
                        };
                    }
                }
            }

            // A null or empty group returns true, so a rule with no criteria fires whenever its
            // trigger does.
            if ((thisPropertyGroup?.Count ?? 0) <= 0)
            {
                return true;
            }
            
            var logicOperator = thisPropertyGroup.LogicOperator;
                
            // Go through each item in this group
            foreach (var thisPropertyItem in thisPropertyGroup.Items)
            {
                bool meetsCondition = false;

                //If group use recursive call
                if (thisPropertyItem is TPropertyCriteriaGroup item)
                {
                    meetsCondition = PropertyMeetsCondition(baseObject, item, _level);
                }
                else
                {
                    //If Property Item
                    if (thisPropertyItem is TPropertyCriteriaItem thisPropItem)
                    {
                        if (thisPropItem.IsSubType)
                        {
                            if (baseObject.GetType().GetProperty(thisPropItem.SubPropertyName).GetValue(baseObject) is TBase thisBaseTypeObject)
                            {
                                meetsCondition = PropertyMeetsCondition(thisBaseTypeObject, thisPropItem);
                            }
                        }
                        else
                        {
                            meetsCondition = PropertyMeetsCondition(baseObject, thisPropItem);
                        }
                    }
                }

                // AND stops at the first failing item with false; OR stops at the first passing
                // item with true. Example: AND over true then false ends false at the second item;
                // OR over false then false ends false after the loop.
                if (logicOperator == eSearchLogicOperator.AND)
                {
                    if (!meetsCondition)
                    {
                        propertyMeetsCondition = false;
                        break;
                    }
                }
                else if (logicOperator == eSearchLogicOperator.OR)
                {
                    if (meetsCondition)
                    {
                        propertyMeetsCondition = true;
                        break;
                    }
                }

                if(logicOperator == eSearchLogicOperator.OR && !meetsCondition)
                {
                    continue;
                }

                // Under AND the result becomes true only on reaching the last item, located by
                // IndexOf, while it passes; earlier passes leave it false. Items that are neither
                // groups nor criteria items count as failing.
                if (logicOperator == eSearchLogicOperator.AND && thisPropertyGroup.Items.IndexOf(thisPropertyItem) == (thisPropertyGroup.Items.Count - 1) && meetsCondition)
                {
                    propertyMeetsCondition = true;
                }
            }

            return propertyMeetsCondition;
        }

        /// <summary>
        /// Evaluates a single criterion. For classifications it uses the object's links, defaults
        /// included, under the criterion's parent classification: ID-based types check HAS or
        /// HAS_OTHER_THAN, free types compare each link's user value and pass on the first match.
        /// Other criteria read the named property by reflection and compare it with CheckProperty.
        /// Objects without IHasClassifications, or with no links under the parent, fail
        /// classification criteria.
        /// </summary>
        private static bool PropertyMeetsCondition(TBase baseObject, TPropertyCriteriaItem pci)
        {
            var propertyMeetsCondition = false;

            if (pci.PropertyType == typeof(TClassification))
            {
                if (baseObject is IHasClassifications hasClassifications)
                {
                    var classLinks = hasClassifications.ClassificationContainer.ClassificationsIncludingDefaults.FindAll((a) => a.ParentClassification.ID == pci.ParentClassificationValueID );

                    if (classLinks.Count > 0)
                    {
                        if ((classLinks[0].ParentClassification.ClassificationType == eClassificationType.SingleParent) || (classLinks[0].ParentClassification.ClassificationType == eClassificationType.Multi)) // single or multi parent classifications
                        {
                            switch (pci.Operator)
                            {
                                case eSearchOperator.HAS:
                                    if (classLinks.Exists((l) => l.ClassificationID == pci.ClassificationValueID))
                                        propertyMeetsCondition = true;
                                    break;

                                // HAS_OTHER_THAN needs more than one link under the parent and
                                // none carrying the target ID, so a single link with another ID
                                // does not pass.
                                case eSearchOperator.HAS_OTHER_THAN:
                                    if (classLinks.Count > 1 && !classLinks.Exists((l) => l.ClassificationID == pci.ClassificationValueID))
                                        propertyMeetsCondition = true;
                                    break;
                            }
                        }
                        else
                        {
                            foreach (var l in classLinks)
                            {
                                if (l.UserValue != null)
                                {
                                    propertyMeetsCondition = CheckProperty(l.UserValue, pci.ClassificationType, baseObject, pci.Operator, pci.Value, pci.Value2);
                                    if(propertyMeetsCondition)
                                    { break; }
                                }   
                            }
                        }
                    }
                }
            }
            else
            {
                propertyMeetsCondition = CheckProperty(baseObject.GetType().GetProperty(pci.Property).GetValue(baseObject), pci.PropertyType, baseObject, pci.Operator, pci.Value, pci.Value2);
            }

            return propertyMeetsCondition;
        }
        
        /// <summary>
        /// Fires a rule's actions once its criteria hold for the object. Disabled actions are
        /// skipped; internal messages are sent one recipient at a time, while the other kinds take
        /// the whole recipient list. Action types other than the four handled here do nothing.
        /// </summary>
        private static void NotifyChange(TBase baseObject, TPropertyChange propertyChange)
        {
            if (PropertyMeetsCondition(baseObject: baseObject, thisCondition: propertyChange.Condition, _level: -1))
            {
                foreach (var action in propertyChange.PropertyActions.Where(action => action.ActionEnabled))
                {
                    switch (action.PropertyActionType)
                    {
                        case ePropertyActionType.SMS:
                            SendSMS(baseObject, action, action.ActionRecipients);
                            break;
                        
                        case ePropertyActionType.Email:
                            SendEmail(baseObject, action, action.ActionRecipients);
                            break;
                        
                        case ePropertyActionType.Internal:
                            foreach (var recipient in action.ActionRecipients)
                            {
                                SendInternalMessage(baseObject, action, recipient);
                            }
                            break;
                        
                        case ePropertyActionType.MSTeams:
                            SendMSTeamsMessage(baseObject, action, action.ActionRecipients);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Converts the formatted text to Teams markdown, fills tags from baseObject and constructs
        /// one TMessageQueue per recipient, addressed to that recipient's webhook ID and typed as a
        /// property change notification. The subject falls back to "AUTOMATED MESSAGE" when empty.
        /// </summary>
        private static void SendMSTeamsMessage(TBase baseObject, TPropertyAction propertyAction, IEnumerable<TActionRecipient> actionRecipients)
        {
            var tOrangeFormattedString = TagReplacer.GetTeamsMarkdownFromFlipper(propertyAction.MessageFormattedText);
            var messageString = new TagReplacer(baseObject, tOrangeFormattedString, '[', ']', '.', true, false, false).FormattedString;
            var subjectString = string.IsNullOrEmpty(propertyAction.Subject) ? "AUTOMATED MESSAGE" :
                new TagReplacer(baseObject, propertyAction.Subject, '[', ']', '.', false, false, false).FormattedString;

            foreach (var recipient in actionRecipients)
            {
                var message = new TMessageQueue(
                    eMessageTransport.MSTeams, recipient.MSTeamsWebHookID, "", messageString, subjectString, usingFormattedText: true)
                {
                    InternalMessageType = eInternalMessageType.PropertyChangeNotification
                };
            }
        }

        /// <summary>
        /// Builds one HTML message with tags filled from baseObject, gathers addresses from every
        /// recipient and constructs one TMessageQueue per address. When there is at least one
        /// address and the object implements IHasCalls, a completed outgoing call record is also
        /// written against the object, with the message and the recipient list in its notes.
        /// </summary>
        private static void SendEmail(TBase baseObject, TPropertyAction propertyAction, IEnumerable<TActionRecipient> actionRecipients)
        {
            string formattedHtmlMsg = new TagReplacement.TagReplacer(baseObject, propertyAction.MessageHTML, '[', ']', '.', true, false, true).FormattedString;
            SMTP smtpMessage = new SMTP
            {
                Message = formattedHtmlMsg,
                Subject = string.IsNullOrEmpty(propertyAction.Subject) ? "AUTOMATED MESSAGE" :
                    new TagReplacer(baseObject, propertyAction.Subject, '[', ']', '.', false, false, true).FormattedString,
                SendAsHTML = true
            };

            // With Graph sending enabled the action's FromEmail is used as-is, even when empty;
            // otherwise an empty FromEmail falls back to the configured SMTP from address.
            if (Settings.MSGraph.SendAutomatedEmailsViaMSGraph)
            {
                smtpMessage.FromAddress = propertyAction.FromEmail;
            }
            else
            {
                smtpMessage.FromAddress = string.IsNullOrEmpty(propertyAction.FromEmail) ?
                    Settings.SMTP.FromAddress : propertyAction.FromEmail;
            }
            foreach (var recipient in actionRecipients)
            {
                // Addresses are appended in recipient order, without removing duplicates.
                smtpMessage.Recipients.AddRange(GetRecipiants(baseObject, propertyAction, recipient, eContactMethod.Email));
            }

            foreach (var address in smtpMessage.Recipients)
            {
                var message = new TMessageQueue(
                    propertyAction.IncludeGarroraCert, propertyAction.PrintTemplateID, address, smtpMessage.FromAddress,
                    smtpMessage.Message, smtpMessage.Subject, baseObject, usingFormattedText: true);
            }

            if (smtpMessage.Recipients.Count > 0 && (baseObject is IHasCalls))
            {
                var recipientStringBuilder = new StringBuilder();
                foreach (var address in smtpMessage.Recipients)
                {
                    // Addresses are joined with ", ", so two addresses A and B give "A, B".
                    if (recipientStringBuilder.Length > 0)
                    {
                        recipientStringBuilder.Append(", ");
                    }

                    recipientStringBuilder.Append(address);
                }

                var call = new TCall(TCall.eCallType.Call);
                call.Add();
                call.TypeClassificationID = EnumToClassification.GetClassificationFromEnum<eContactMethod>(eContactMethod.Email, "Communication Type").ID;
                call.Outgoing = true;
                call.Complete = true;
                // The HTML message and a Recipients paragraph are appended to whatever Notes held
                // after Add.
                call.Notes = $"{call.Notes}{formattedHtmlMsg}<p>Recipients:{recipientStringBuilder.ToString()}";
                call.CallDateAndTime = DateTime.Now;
                call.AssignedContactID = TBase.GetUserInfo().User.ContactID;
                if (baseObject is IHasCompany && (((IHasCompany)baseObject).Company != null))
                    call.CompanyID = ((IHasCompany)baseObject).Company.ID;
                // The call is linked back to the changed object by table and ID, and to its
                // company when it has one.
                call.ForeignTable = baseObject.DatabaseTable;
                call.ForeignID = baseObject.ID;
                call.AssignedContactID = TBase.GetUserInfo().User.ContactID;
                call.Update();
            }
        }

        /// <summary>
        /// For each recipient resolves mobile numbers and constructs one SMS queue entry per number
        /// with the tag-filled plain text and a fixed subject. After each recipient the number last
        /// used is stored in the text message settings; a recipient with no numbers stores an empty
        /// string.
        /// </summary>
        private static void SendSMS(TBase baseObject, TPropertyAction propertyAction, IEnumerable<TActionRecipient> actionRecipients)
        {
            foreach (var recipient in actionRecipients)
            {
                var recipients = new List<string>();

                recipients.AddRange(GetRecipiants(baseObject, propertyAction, recipient, eContactMethod.Mobile));

                string preferredFormat = "";
                string fromNumber = Settings.TextMessage.FromNumber;
                string message =
                    new TagReplacement.TagReplacer(baseObject, propertyAction.MessagePlainText, '[', ']', '.', false, false, false).FormattedString;

                foreach (string mobile in recipients)
                {
                    // preferredFormat takes each number in turn, so after the loop it holds the
                    // last number queued.
                    preferredFormat = mobile;

                    var textMessage = new TMessageQueue(
                        eMessageTransport.SMS, preferredFormat, fromNumber, message, "Garrora4 Property Change", usingFormattedText: true);
                }

                Settings.TextMessage.LastMessageSentTo = preferredFormat;
            }
        }
        
        /// <summary>
        /// Sends the rule's formatted message to users resolved from one recipient entry. A
        /// positive group ID takes priority and sends to each group user; a missing, archived or
        /// deleted group, or one without users, sends nothing and writes no audit. Otherwise a
        /// lookup constant, a special recipient attribute or the entry's fixed user ID gives a
        /// single user, and an unresolved user is audited as an error.
        /// </summary>
        public static void SendInternalMessage(TBase baseObject, TPropertyAction propertyAction, TActionRecipient actionRecipient)
        {
            if (actionRecipient.GroupID > 0)
            {
                TGroup tGroup = null;
                try
                {
                    tGroup = new TGroup(actionRecipient.GroupID, TBase.eReadOptions.Any_USE_WITH_CARE);
                }
                catch (RecordNotFoundException)
                {
                    //Best efforts already failed, record does not exist, swallow
                }

                if (tGroup == null || tGroup.ArchivedOrDeleted || tGroup.Users == null || tGroup.Users.Count <= 0)
                    return;
                
                foreach (var user in tGroup.Users)
                {
                    SendSingleInternalMessage(baseObject, user.ID, propertyAction);
                }

                return;

            }

            var ID = 0;
            // The account manager lookup needs a company on the object and a user on its account
            // manager; otherwise ID stays 0.
            if (actionRecipient.InternalLookUpRecipient == INTERNAL_RECIPIENT_COMPANY_ACCOUNT_MANAGER)
            {
                if (baseObject is IHasCompany objWithCompany)
                {
                    if (objWithCompany.Company != null)
                    {
                        var accountManager = objWithCompany.Company.AccountManager;

                        if (accountManager != null)
                        {
                            if (accountManager.User != null)
                            {
                                ID = accountManager.User.ID;
                            }
                        }
                    }
                }
            }
            else if (actionRecipient.InternalLookUpRecipient == INTERNAL_RECIPIENT_ENGINEER_PLANNING_ENGINEER)
            {
                // The planning's own engineer is used only when the object is a TEngineerPlanning
                // whose contact has a user.
                if (baseObject is TEngineerPlanning thisPlanning)
                {
                    if (thisPlanning.Contact != null && thisPlanning.Contact.User != null)
                    {
                        ID = thisPlanning.Contact.User.ID;
                    }
                }
            }
            else if (actionRecipient.InternalLookUpRecipient == INTERNAL_RECIPIENT_ENGINEERS)
            {
                // For a TEngineerPlanning the message goes to every engineer entry on its job,
                // with an audit line for each entry lacking a contact or user, and the method
                // returns. For any other object type ID stays 0, so the error audit below is
                // written.
                if (baseObject is TEngineerPlanning thisEngineerPlanning && thisEngineerPlanning.Job != null && thisEngineerPlanning.Job.EngineerPlanningsEntries != null)
                {
                    foreach (var e in thisEngineerPlanning.Job.EngineerPlanningsEntries)
                    {
                        if (e.Contact != null && e.Contact.User != null)
                        {
                            SendSingleInternalMessage(baseObject, e.Contact.User.ID, propertyAction);
                        }
                        else
                        {
                            TAudit.Write(TConst.AuditType.Notification, $"Failed to sent Internal PCN to {e.DisplayName}, Missing Contact/ User");
                        }
                    }
                    return;
                }
            }
            else if (actionRecipient.UseSpecialRecipient)
            {
                // find the first
                var contact = GetSpecialRecipient(baseObject, propertyAction.PropertyChange, actionRecipient) as TContact;

                if (contact != null && contact.User != null && contact.User.ID > 0)
                {
                    ID = contact.User.ID;
                }
            }
            else
            {
                // Otherwise the entry's fixed user ID is used; a value of 0 or less counts as
                // unresolved.
                ID = actionRecipient.UserID;
            }

            if (ID > 0)
                SendSingleInternalMessage(baseObject, ID, propertyAction);
            else
                TAudit.Write(eAuditLevel.Error, TConst.AuditType.Notification, $"Failed to send Internal PCN to {actionRecipient.RecipientDisplayName}, Missing Contact/ User", baseObject, baseObject.DatabaseTable, baseObject.ID);
        }

        /// <summary>
        /// Fills tags in the formatted text and constructs an internal message queue entry for one
        /// user ID, linked to the object's ID and table name.
        /// </summary>
        private static void SendSingleInternalMessage(TBase baseObject, int userID, TPropertyAction propertyAction)
        {
            var tOrangeFormattedString = propertyAction.MessageFormattedText;
            var msgString = new TagReplacement.TagReplacer(baseObject, tOrangeFormattedString, '[', ']', '.', true, true, false).FormattedString;
            new TMessageQueue(eInternalMessageType.PropertyChangeNotification, "", userID, msgString, baseObject.ID, baseObject._databaseTableName, usingFormattedText: true);
        }

        /// <summary>
        /// Fires only when the rule names a positive target classification ID equal to the new
        /// value, so a target of 0 or -1 never fires here.
        /// </summary>
        private static void CheckClassification(int propertyValue, TBase baseObject, TPropertyChange propertyChange)
        {
            if ((propertyChange.ClassificationToID > 0) && (propertyValue == propertyChange.ClassificationToID))
            {
                NotifyChange(baseObject, propertyChange);
            }
        }

        /// <summary>
        /// A completion value of 100 counts as complete and anything else as incomplete; the rule
        /// fires when its target text matches "True" or "False" accordingly, ignoring case.
        /// Example: 100 with target "true" fires, 99 with target "False" fires, and a non-integer
        /// value fires nothing.
        /// </summary>
        private static void CheckActionListComplete(object value, TBase baseObject, TPropertyChange propertyChange)
        {
            if(int.TryParse(value.ToString(), out var actionListComplete))
            {
                var isComplete = actionListComplete == 100;
                if (propertyChange.TargetToText.Equals(isComplete.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    NotifyChange(baseObject, propertyChange);
                }
            }
        }

        /// <summary>
        /// For the Complete property with a bool value, only a change to true against a "True"
        /// target can fire, and the item's current Complete text must then equal the target
        /// exactly, so a target of "true" passes the first test but not the second. Any other
        /// property, or a non-bool Complete value, fires when the rule's answer link equals the
        /// item's.
        /// </summary>
        private static void CheckActionListItem(object value, string propertyName, TBase baseObject, TPropertyChange propertyChange, TActionListItem alItem)
        {
            if((propertyName == nameof(TActionListItem.Complete)) && (value is bool))
            {
                var completeVal = (bool)value;

                if (completeVal && propertyChange.TargetToText.Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    if (alItem.Complete.ToString() == propertyChange.TargetToText)
                    {
                        NotifyChange(baseObject, propertyChange);
                    }
                }
            }
            else
            {
                if (propertyChange.TargetToActionListAnswerLinkID == alItem.AnswerLinkItemID)
                {
                    NotifyChange(baseObject, propertyChange);
                }
            }
        }

        /// <summary>
        /// Works out the rule-lookup key for a property, returning the type used to find rules and
        /// possibly rewriting className and actualPropertyName. Classification links use the root
        /// classification's description as the property name. Action list items and lists build a
        /// pipe-joined path led by the module friendly name, then replace the class name with
        /// "Sales Process" or "Action List". Otherwise the type comes from the property's
        /// PCNPropertyAttribute, with custom PCN types given their friendly class name. Null means
        /// the property is not tracked.
        /// </summary>
        private static Type GetType(TBase baseObject, string propertyName, ref string className, ref string actualPropertyName, TBase additionalObject = null)
        {
            Type type = null;
            
            if(additionalObject is TClassificationLink thisClassificationLink)
            {
                type = typeof(TClassification);

                // When the link has no positive classification ID or no root classification, the
                // property name is left as passed in.
                if (thisClassificationLink.ClassificationID > 0 && thisClassificationLink.Classification.RootClassification != null)
                {
                    actualPropertyName = thisClassificationLink.Classification.RootClassification.Description;
                }

                return type;
            }
            else if (additionalObject is TActionListItem alItem && alItem.ParentObject is TActionList)
            {
                if (alItem.ParentObject is TActionList thisActionList)
                {

                    if (propertyName == nameof(TActionListItem.IsDraft))
                        return null;

                    className = CheckForCustomPCNType(baseObject, className, true);
                    type = typeof(TActionListItem);
                    if (propertyName == nameof(TActionListItem.Complete))
                    {
                        //We have to construct the property name this way due to the multiple Action Lists on different object types
                        //Year|ALTemplateDescripton|AlItemTemplateDescription|Complete
                        actualPropertyName = $"{className}|{thisActionList.Description}|{alItem.Description}|{propertyName}";
                        
                    }
                    else if (propertyName == nameof(TActionListItem.Answer))
                    {
                        // Example: a module named Job with list Survey and item Q1 gives
                        // "Job|Survey|Q1|Complete" for Complete and "Job|Survey|Q1" for Answer;
                        // any other item property returns null.
                        actualPropertyName = $"{className}|{thisActionList.Description}|{alItem.Description}";
                    }
                    else
                    {
                        return null;
                    }

                    // The class name is replaced only after the path is built, so the path keeps
                    // the module name while the lookup class becomes the generic list kind.
                    if (thisActionList.IsSalesProcess)
                    {
                        className = "Sales Process";
                    }
                    else
                    {
                        className = "Action List";
                    }
                    
                    return type;
                }

            }
            else if (additionalObject is TActionList alist)
            {
                if (propertyName == nameof(TActionList.IsDraft))
                    return null;

                className = CheckForCustomPCNType(baseObject, className, true);
                type = typeof(TActionList);
                // For a whole list the path is module name, list description and "Complete", for
                // example "Job|Survey|Complete".
                actualPropertyName = $"{className}|{alist.Description}|{nameof(TActionList.Complete)}";
                if (alist.IsSalesProcess)
                {
                    className = "Sales Process";
                }
                else
                {
                    className = "Action List";
                }
                
                return type;
            }

            else if (baseObject is IIsCustomPCNType thisCustomPCN)
            {
                className = CheckForCustomPCNType(baseObject, className);

                return GetPropertyTypeFromNameAndObject(propertyName, baseObject);
            }
            return GetPropertyTypeFromNameAndObject(propertyName, baseObject);
        }

        /// <summary>
        /// Returns the friendly name registered for a custom PCN type and its context when the
        /// object's lookup property currently holds the lookup value, compared as strings;
        /// otherwise returns className unchanged.
        /// </summary>
        private static string CheckForCustomPCNActionListType(TBase baseObject, string className)
        {
            if (baseObject is IIsCustomPCNType thisCustomPCN)
            {
                Type customPCNType = baseObject.GetType();
                
                if (thisCustomPCN.PCNLookUp != null &&
                    customPCNType.GetProperty(thisCustomPCN.PCNLookUp.PropertyName).GetValue(baseObject).ToString() ==
                    thisCustomPCN.PCNLookUp.PropertyValue.ToString())
                {
                    if (PCNModules.PCNTypeMetadata.TryGetValue(
                        new PCNTypeWrapper(customPCNType, thisCustomPCN.PCNLookUp.Context), out var metadata))
                    {
                        className = metadata.FriendlyName;
                    }
                }
            }

            return className;
        }
        
        /// <summary>
        /// Resolves the friendly name that the PCN module uses for the object's type.
        /// </summary>
        private static string CheckForCustomPCNType(TBase baseObject, string className, bool isForActionList = false)
        {
            // For custom types the friendly name applies only while the lookup property's value,
            // compared as text, equals the configured lookup value; otherwise className comes back
            // unchanged.
            Type customPCNType = baseObject.GetType();

            if (baseObject is IIsCustomPCNType thisCustomPCN)
            {
                if (thisCustomPCN.PCNLookUp != null && customPCNType.GetProperty(thisCustomPCN.PCNLookUp.PropertyName).GetValue(baseObject).ToString() == thisCustomPCN.PCNLookUp.PropertyValue.ToString())
                {
                    if (PCNModules.PCNTypeMetadata.TryGetValue(
                        new PCNTypeWrapper(customPCNType, thisCustomPCN.PCNLookUp.Context), out var metadata))
                    {
                        className = metadata.FriendlyName;
                    }

                    // For action lists the name is taken instead from the action-list metadata
                    // entry whose type wrapper equals this type and context, replacing the name
                    // found just above.
                    if (isForActionList)
                    {
                        className = PCNModules.PCNActionListTypeMetadata_FlatList.Find(f =>
                            f.TypeWrapper.PCNTypeWrapper ==
                            new PCNTypeWrapper(customPCNType, thisCustomPCN.PCNLookUp.Context)).ModuleData.FriendlyName;
                    }
                }
            }
            else
            {
                // Ordinary types are looked up under context None.
                if (PCNModules.PCNTypeMetadata.TryGetValue(
                    new PCNTypeWrapper(customPCNType, ePCNContext.None), out var metadata))
                {
                    className = metadata.FriendlyName;
                }

                if (isForActionList)
                {
                    className = PCNModules.PCNActionListTypeMetadata_FlatList.Find(f =>
                        f.TypeWrapper.PCNTypeWrapper == new PCNTypeWrapper(customPCNType, ePCNContext.None)).ModuleData
                            .FriendlyName;
                }
            }
            

            return className;
        }

        /// <summary>
        /// Resolves one recipient entry to contact strings for the requested method. The first
        /// applicable source wins, in this order: a special recipient attribute (falling back to
        /// internal lookups when none is found), a contact type, a group, a site or company
        /// property, then a custom value or the entry's own contact item. Only the last source
        /// filters out empty strings.
        /// </summary>
        private static List<string> GetRecipiants(TBase baseObject, TPropertyAction propertyAction, TActionRecipient actionRecipient, eContactMethod contactMethod)
        {
            var recipients = new List<string>();

            if (actionRecipient.UseSpecialRecipient)
            {
                var specialRecipient = GetSpecialRecipient(baseObject, propertyAction.PropertyChange, actionRecipient);

                if (specialRecipient == null)
                {
                    recipients.AddRange(GetInternalRefContactItem(baseObject, propertyAction, actionRecipient, contactMethod));
                    return recipients;
                }

                recipients.Add(FindContactItem(specialRecipient, contactMethod));
                return recipients;
            }

            if (actionRecipient.ContactTypeID > 0)
            {
                var specialRecipients = GetSpecialRecipientsForContactType(baseObject, propertyAction.PropertyChange, actionRecipient);

                // A null list means a company property without a company-wide attribute; nothing
                // is sent for this entry.
                if (specialRecipients == null) 
                    return recipients;
                
                foreach (var contact in specialRecipients)
                {
                    var details = FindContactItem(contact, contactMethod);
                    recipients.Add(details);
                }

                return recipients;
            }

            if (actionRecipient.GroupID > 0)
            {
                var thisGroup = actionRecipient.Group;

                if ((thisGroup?.Users != null) && (thisGroup.Users.Count > 0))
                {
                    // Group users resolve to their company or contact, and null entries are
                    // skipped.
                    foreach (var item in ObjectWithContactItems(thisGroup))
                    {
                        if (item == null)
                            continue;
                        
                        var email = FindContactItem(item, contactMethod);
                        recipients.Add(email);
                    }
                }

                return recipients;
            }

            // if not special company
            if (!string.IsNullOrEmpty(actionRecipient.RecipientSiteOrCompany))
            {
                var itemWithContacts = GetObjectWithContacts(baseObject, propertyAction, actionRecipient);

                if (itemWithContacts?.Contacts != null)
                {
                    // Uses the first contact item of the requested method on the main company
                    // contact; when either is missing, a null string is added.
                    var item = GetMainCompanyContact(itemWithContacts)?.ContactItems.Find((o) => o.ContactType == contactMethod)?.Value;
                    recipients.Add(item);
                }

                return recipients;
            }

            var s = "";

            // Custom recipients use the free text stored on the entry; otherwise the entry's
            // linked contact item supplies the value.
            if (actionRecipient.UseCustomRecipent)
            {
                s = actionRecipient.RecipientCustomContactInfo;
            }
            else
            {
                s = actionRecipient.ContactItem?.Value;
            }

            if (!string.IsNullOrEmpty(s))
            {
                recipients.Add(s);
            }

            return recipients;
        }

        /// <summary>
        /// Delegates to TContact.GetContactItemText with the object's contact items and its three
        /// display-info items.
        /// </summary>
        private static string FindContactItem(IHasContactItems objectWithItems, eContactMethod type)
        {
            return TContact.GetContactItemText(
                type, objectWithItems.ContactItems, objectWithItems.ContactItemDisplayInfoItem1,
                objectWithItems.ContactItemDisplayInfoItem2, objectWithItems.ContactItemDisplayInfoItem3);
        }

        /// <summary>
        /// Maps the internal lookup constants to contact strings: the company's account manager,
        /// every engineer entry on a job (reached from a job or from an engineer planning), or the
        /// planning's own engineer. Unknown constants return an empty list.
        /// </summary>
        private static List<string> GetInternalRefContactItem(TBase baseObject, TPropertyAction propertyAction, TActionRecipient actionRecipient, eContactMethod type)
        {
            var recievers = new List<string>();

            switch (actionRecipient.InternalLookUpRecipient)
            {
                case INTERNAL_RECIPIENT_COMPANY_ACCOUNT_MANAGER:
                {
                    if (baseObject is IHasCompany objWithCompany)
                    {
                        if (objWithCompany.Company != null)
                        {
                            var accountManager = objWithCompany.Company.AccountManager;

                            if (accountManager != null)
                            {
                                recievers.Add(FindContactItem(accountManager, type));
                            }
                        }
                    }
                }
                break;

                case INTERNAL_RECIPIENT_ENGINEERS:
                {
                    if (baseObject is TJob thisJob)
                    {
                        foreach (var e in thisJob.EngineerPlanningsEntries)
                        {
                            recievers.Add(FindContactItem(e.Contact, type));
                        }
                    }
                    else if (baseObject is TEngineerPlanning thisPlanning)
                    {
                        if (thisPlanning.Job != null && thisPlanning.Job.EngineerPlanningsEntries != null)
                        {
                            foreach (var e in thisPlanning.Job.EngineerPlanningsEntries)
                            {
                                recievers.Add(FindContactItem(e.Contact, type));
                            }
                        }
                    }
                }
                break;

                case INTERNAL_RECIPIENT_ENGINEER_PLANNING_ENGINEER:
                {
                    if (baseObject is TEngineerPlanning thisPlanning && thisPlanning.Contact != null)
                    {
                        recievers.Add(FindContactItem(thisPlanning.Contact, type));
                    }
                }
                break;
            }
            return recievers;
        }

        /// <summary>
        /// Returns the first contact flagged as main company contact, or null when the list is null
        /// or empty or none is flagged.
        /// </summary>
        private static TContact GetMainCompanyContact(IHasContacts itemWithContacts)
        {
            if ((itemWithContacts.Contacts == null) || (itemWithContacts.Contacts.Count <= 0))
            {
                return null;
            }

            return itemWithContacts.Contacts.Find((c) => c.MainCompanyContact);
        }

        /// <summary>
        /// Finds the type whose object metadata friendly name equals the given text exactly,
        /// case-sensitive; returns null when none does.
        /// </summary>
        public static Type ResolveByFriendlyName(string friendlyName)
        {
            return TConst.ObjectMetadata.Keys.FirstOrDefault(key => ObjectMetadata[key].FriendlyName.Equals(friendlyName));
        }
        
        /// <summary>
        /// Pairs a candidate rule with whether CheckPropertyChangeV2 must still run operator and
        /// type checks before notifying.
        /// </summary>
        public class PropertyChangeToFireWrapper
        {
            public TPropertyChange PropertyChange { get; set; }
            public bool RequiresAdditionalCheck { get; set; }

            /// <summary>
            /// Wrapper class for Property Changes loaded from database
            /// </summary>
            /// <param name="pc">Proprty change to fire</param>
            /// <param name="additionalCheckRequired">if true additional checks will be carried out</param>
            public PropertyChangeToFireWrapper(TPropertyChange pc, bool additionalCheckRequired)
            {
                PropertyChange = pc;
                RequiresAdditionalCheck = additionalCheckRequired;
            }
        }

        /// <summary>
        /// Finds the contact for a special recipient by scanning every public property for an
        /// ActionRecipient attribute whose display name equals the recipient's. Company and address
        /// properties yield their main contact, or their invoice contact for invoices and credits;
        /// contact properties yield the contact itself. When several properties match, the last one
        /// scanned wins, and a later match whose contact search finds nothing replaces an earlier
        /// result with null.
        /// </summary>
        private static IHasContactItems GetSpecialRecipient(TBase baseObject, TPropertyChange propertyChange, TActionRecipient recipient)
        {
            IHasContactItems contact = null;

            // go though each property in the baseObject 
            foreach (var p in baseObject.GetType().GetProperties())
            {
                // each property might have the attribute
                var customAttributes = p.GetCustomAttributes(typeof(ActionRecipient), false);

                if (customAttributes != null)
                {
                    foreach (var attr in customAttributes)
                    {
                        // does this have the needed attribute for the Special Recipient
                        if (((ActionRecipient)attr).DisplayName.Equals(recipient.RecipientDisplayName))
                        {
                            // get the property value
                            var propertyValue = p.GetValue(baseObject, null);

                            // see if due to intergration that the property type is type then we need to check the name since the default contact is a type of contact not company, we alos need to check for invoice and credits
                            if (p.PropertyType == typeof(TCompany))
                            {
                                if (propertyValue is IHasContacts itemWithContact && itemWithContact.Contacts != null)
                                {
                                    if (baseObject is TInvoice || baseObject is TCredit)
                                    {
                                        // take the contact which is an invoice company main contact so we have an IHasContactItems.
                                        contact = itemWithContact.Contacts.Find((c) => c.InvoiceCompanyContact);
                                    }
                                    else
                                    {
                                        // take the contact which is a main company contact so we have an IHasContactItems.
                                        contact = itemWithContact.Contacts.Find((c) => c.MainCompanyContact);    
                                    }                                    
                                }
                            }
                            else if (p.PropertyType == typeof(TAddress))
                            {
                                if (propertyValue is IHasContacts itemWithContact && itemWithContact.Contacts != null)
                                {
                                    if (baseObject is TInvoice || baseObject is TCredit)
                                    {
                                        // take the contact which is an invoice address contact so we have an IHasContactItems.
                                        contact = itemWithContact.Contacts.Find((c) => c.InvoiceAddressContact);
                                    }
                                    else
                                    {
                                        // take the contact which is a main address contact so we have an IHasContactItems.
                                        contact = itemWithContact.Contacts.Find((c) => c.MainAddressContact);
                                    } 
                                }
                            }
                            else if (p.PropertyType == typeof(TContact))
                            {
                                contact = (TContact)propertyValue;
                            }
                        }
                    }
                }
            }

            return contact;
        }

        /// <summary>
        /// Collects contacts whose contact type classification equals the recipient's ContactTypeID
        /// from the property named by InternalLookUpRecipient. A company property needs a
        /// company-wide attribute, which widens the search to all of the company's contacts;
        /// without it null is returned. Other IHasContacts values use their own contact list. An
        /// empty lookup name returns an empty list, and with several attributes the same contact
        /// can be added more than once.
        /// </summary>
        private static List<IHasContactItems> GetSpecialRecipientsForContactType(TBase baseObject, TPropertyChange propertyChange, TActionRecipient recipient)
        {
            var recipients = new List<IHasContactItems>();

            if (!string.IsNullOrEmpty(recipient.InternalLookUpRecipient))
            {

                // Here InternalLookUpRecipient names a property of the object, not one of the
                // internal lookup constants.
                var pInfo = baseObject.GetType().GetProperty(recipient.InternalLookUpRecipient);

                var customAttributes = pInfo.GetCustomAttributes(typeof(PCNRecipientContactTypeAttribute), false);

                if (customAttributes != null)
                {
                    foreach (PCNRecipientContactTypeAttribute attr in customAttributes)
                    {
                        // get the property value
                        var propertyValue = pInfo.GetValue(baseObject);

                        // see if the property values HAS contacts
                        if (propertyValue is IHasContacts itemWithContacts)
                        {
                            List<TContact> contacts = itemWithContacts.Contacts;

                            // if the attrbute states IsCompanyWide then the contact list should include ALL contacts of the company
                            if (attr.IsCompanyWide && propertyValue is TCompany company)
                            {
                                contacts = company.GetAllContacts();
                            }
                            else if (!attr.IsCompanyWide && propertyValue is TCompany)
                            {
                                // Returning null ends the scan and discards contacts gathered
                                // under earlier attributes.
                                return null;
                            }

                            // now go though the contacts lookign for the ones with the matching contact type classification
                            foreach (var contact in contacts)
                            {
                                if (contact.ContactTypeClassificationID == recipient.ContactTypeID)
                                {
                                    recipients.Add(contact);
                                }
                            }
                        }
                    }
                }
            }

            return recipients;
        }

        /// <summary>
        /// Reads the property named by RecipientSiteOrCompany from the object, using the type
        /// resolved from the rule's base object friendly name, and casts it to IHasContacts.
        /// Returns null when no name is set.
        /// </summary>
        private static IHasContacts GetObjectWithContacts(TBase baseObject, TPropertyAction propertyAction, TActionRecipient actionRecipient)
        {
            if (string.IsNullOrEmpty(actionRecipient.RecipientSiteOrCompany))
            {
                return null;
            }
            
            var propertyType = ResolveByFriendlyName(propertyAction.PropertyChange.BaseObject);

            var property = actionRecipient.RecipientSiteOrCompany;

            return (IHasContacts)propertyType.GetProperty(property).GetValue(baseObject, null);
        }

        /// <summary>
        /// Gets the correct contact for IHasContact from with in a group
        /// </summary>
        private static IEnumerable<IHasContactItems> ObjectWithContactItems(TGroup group)
        {
            var recipients = new List<IHasContactItems>();

            if ((group.Users == null) || (group.Users.Count <= 0))
            {
                return recipients;
            }

            foreach (var thisUser in group.Users)
            {
                // Company users contribute their company and contact users their contact; other
                // user types add nothing.
                switch (thisUser.UserType)
                {
                    case TUser.eUserTypes.Company:
                        recipients.Add(thisUser.Company);
                        break;

                    case TUser.eUserTypes.Contact:
                        recipients.Add(thisUser.Contact);
                        break;
                }
            }

            return recipients;
        }


        /// <summary>
        /// Returns the PropertyType named by the property's PCNPropertyAttribute, or null when the
        /// property or attribute is missing.
        /// </summary>
        private static Type GetPropertyTypeFromNameAndObject(string propertyName, TBase baseObject, ePCNContext? context = null)
        {
            return GetPCNAttributesFromNameAndObject(propertyName, baseObject, context)?.PropertyType ?? null;
        }
        
        /// <summary>
        /// Selects the PCNPropertyAttribute for a property: with no context, the first declared;
        /// with a context, the first whose context equals it or is None, so a None attribute
        /// declared ahead of an exact match wins. Example: attributes None then X, asked for X,
        /// return the None one. Returns null when there is no such attribute; a missing property
        /// also writes a console line.
        /// </summary>
        private static PCNPropertyAttribute GetPCNAttributesFromNameAndObject(string propertyName, TBase baseObject, ePCNContext? context)
        {
            var propertyInfo = baseObject.GetType().GetProperty(propertyName);

            if (propertyInfo == null)
            {
                Console.WriteLine("GetPCNAttributesFromNameAndObject - Property Info Is Null");
                return null;
            }

            var constrainedPCNAttributes = (PCNPropertyAttribute[])Attribute.GetCustomAttributes(propertyInfo, typeof(PCNPropertyAttribute));

            if (constrainedPCNAttributes == null || constrainedPCNAttributes.Length == 0)
            {
                return null;
            }
            
            PCNPropertyAttribute pcnPropertyAttribute = null;

            if (!context.HasValue)
            {
                pcnPropertyAttribute = constrainedPCNAttributes[0];
            }
            else
            {
                foreach (var c in constrainedPCNAttributes)
                {
                    var attributeContext = c.Context;
                    var requestedContext = context;

                    if (attributeContext == requestedContext || c.Context == ePCNContext.None)
                    {
                        pcnPropertyAttribute = c;
                        break;
                    }
                }
            }

            return pcnPropertyAttribute;
        }
        
        /// <summary>
        /// Builds a hidden criteria group with one EQUALS criterion requiring the custom type's
        /// lookup property to equal its lookup value, and attaches the field descriptor found for
        /// that property under the type's context. PropertyMeetsCondition ANDs this group ahead of
        /// a rule's own criteria.
        /// </summary>
        public static TPropertyCriteriaGroup HiddenCondition(IIsCustomPCNType customPCNType)
        {
            var item = new TPropertyCriteriaGroup
            {
                Hidden = true
            };

            var thisCategory = new TPropertyCriteriaItem(customPCNType.PCNLookUp.PropertyName, eSearchOperator.EQUALS, customPCNType.PCNLookUp.PropertyValue);

            var uProFD = new TPropertyDescriptorList(new PCNTypeWrapper(customPCNType.GetType(), customPCNType.PCNLookUp.Context)).PropertyDescriptors.Find((p) => p.PropertyName == customPCNType.PCNLookUp.PropertyName);
            thisCategory.UnprocessedFieldDescriptor = uProFD;
            
            item.Items.Add(thisCategory);

            if (item.Items.Count > 0)
            {
                return item;
            }

            return null;
        }
        
        /// <summary>
        /// Lookup tables mapping types and contexts to the friendly names and parent types of PCN
        /// modules. Each property builds a fresh dictionary or list on every read, so code that
        /// reads them repeatedly, for example inside a Find predicate, rebuilds them each time.
        /// </summary>
        public static class PCNModules
        {
            public static Dictionary<PCNActionListTable, PCNModuleMeta> PCNActionListTablesMetadata
            {
                get
                {
                    var dic = new Dictionary<PCNActionListTable, PCNModuleMeta>();
                    // Each action-list group value carrying a PCNEnumAttribute contributes its
                    // base type, context, description and sub-type; values without the attribute
                    // are left out.
                    foreach (eActionListGroups actionList in System.Enum.GetValues(typeof (eActionListGroups)))
                    {
                        var memInfo = typeof(eActionListGroups).GetMember(actionList.ToString());
                        if (memInfo.Length > 0)
                        {
                            var pcnEnumAttribute = (PCNEnumAttribute)Attribute.GetCustomAttribute(memInfo[0], typeof(PCNEnumAttribute));
                            if (pcnEnumAttribute != null)
                            {
                                dic.Add(new PCNActionListTable(new PCNTypeWrapper(pcnEnumAttribute.BaseType, pcnEnumAttribute.PCNContext), actionList), new PCNModuleMeta(pcnEnumAttribute.Description, pcnEnumAttribute.SubType));
                            }
                        }
                    }

                    // The job equipment action list entry is added after the enum entries;
                    // Dictionary.Add throws ArgumentException if an equal key was already added
                    // from the enum.
                    dic.Add(new PCNActionListTable(new PCNTypeWrapper(typeof(TEquipmentActionListLink), ePCNContext.EquipmentActionListLink_Job), eActionListGroups.EquipmentActionListLink), new PCNModuleMeta("Job Equipment Action List", typeof(TJob)));
                    return dic;
                }
            }
            
            public static List<PCNActionListTypeMetadata_Flat> PCNActionListTypeMetadata_FlatList
            {
                get
                {
                    var tmd = PCNActionListTablesMetadata;

                    if (tmd == null)
                    {
                        return null;
                    }

                    // Flattened in dictionary enumeration order and left unsorted, unlike the type
                    // list below.
                    return tmd.ToList()
                        .ConvertAll(kvp => new PCNActionListTypeMetadata_Flat(kvp.Key, kvp.Value));
                }
            }

            public static Dictionary<PCNTypeWrapper, PCNModuleMeta> PCNTypeMetadata
            {
                get
                {
                    var dic = new Dictionary<PCNTypeWrapper, PCNModuleMeta>();
                    foreach (var item in TConst.ObjectMetadata)
                    {
                        // Object metadata types qualify only when they derive from TBase and
                        // implement ISupportsPropertyChangeNotificationsV2, and they are
                        // registered under context None.
                        if((item.Key.IsSubclassOf(typeof(TBase))) && (typeof(ISupportsPropertyChangeNotificationsV2).IsAssignableFrom(item.Key)))
                        {
                            dic.Add(new PCNTypeWrapper(item.Key, ePCNContext.None), new PCNModuleMeta(item.Value.FriendlyName, null));
                        }
                    }
                    // Contextual entries follow: one type can appear several times under different
                    // contexts, each with its own friendly name, its parent type where given, and
                    // an AddNewDescriptor for creation events.
                    dic.Add(new PCNTypeWrapper(typeof(TIncidentItem), ePCNContext.SalesEnquiry), new PCNModuleMeta("Sales Enquiry", null));
                    dic.Add(new PCNTypeWrapper(typeof(TIncidentItem), ePCNContext.TechIncident), new PCNModuleMeta("Tech Incident", null));
                    dic.Add(new PCNTypeWrapper(typeof(TActionList), ePCNContext.SalesEnquiry), new PCNModuleMeta("Sales Process", null));
                    dic.Add(new PCNTypeWrapper(typeof(TEngineerPlanning), ePCNContext.EngineerPlanning_Job), new PCNModuleMeta("Job Engineer Planning", typeof(TJob))
                    {
                        AddNewDescriptor = "New Engineer Added To Job"
                    });
                    dic.Add(new PCNTypeWrapper(typeof(TEngineerPlanning), ePCNContext.EngineerPlanning_Project), new PCNModuleMeta("Project Engineer Planning", typeof(TProject))
                    {
                        AddNewDescriptor = "New Engineer Added To Project"
                    });
                    dic.Add(new PCNTypeWrapper(typeof(TAddress), ePCNContext.Address_Contact), new PCNModuleMeta("Contact Address", typeof(TContact))
                    {
                        AddNewDescriptor = "New Address Created For Contact"
                    });
                    dic.Add(new PCNTypeWrapper(typeof(TAddress), ePCNContext.Address_Company), new PCNModuleMeta("Company Address", typeof(TCompany))
                    {
                        AddNewDescriptor = "New Address Created For Company"
                    });
                    dic.Add(new PCNTypeWrapper(typeof(TEquipmentLink), ePCNContext.EquipmentLink_Job), new PCNModuleMeta("Job Equipment Link", typeof(TJob))
                    {
                        AddNewDescriptor = "New Equipment Added To Job"
                    });
                    dic.Add(new PCNTypeWrapper(typeof(TEquipmentLink), ePCNContext.EquipmentLink_Quote), new PCNModuleMeta("Quote Equipment Link ", typeof(TQuote))
                    {
                        AddNewDescriptor = "New Equipment Added To Quote"
                    });
                    dic.Add(new PCNTypeWrapper(typeof(TEquipmentActionListLink), ePCNContext.EquipmentActionListLink_Main), new PCNModuleMeta("Equipment Action List", typeof(TEquipment))
                    {
                        AddNewDescriptor = "New Equipment Action List Added To Job"
                    });

                    return dic;
                }
            }

            public static List<PCNTypeMetadata_Flat> PCNTypeMetadata_FlatList
            { 
                get
                {
                    var tmd = PCNTypeMetadata;

                    if (tmd == null)
                    {
                        return null;
                    }

                    // Sorted by display name for presentation.
                    return tmd
                        .ToList()
                        .ConvertAll(kvp => new PCNTypeMetadata_Flat(kvp.Key, kvp.Value))
                        .OrderBy(m => m.DisplayName)
                        .ToList();
                }
            }
            
            /// <summary>
            /// Flat record of one type metadata entry; DisplayName and ToString give the friendly
            /// name, or null without module data.
            /// </summary>
            public class PCNTypeMetadata_Flat
            {
                public PCNTypeWrapper TypeWrapper { get; private set; }

                public PCNModuleMeta ModuleData { get; private set; }
                public string DisplayName => ModuleData?.FriendlyName;

                public PCNTypeMetadata_Flat(PCNTypeWrapper typeWrapper, PCNModuleMeta moduleData)
                {
                    TypeWrapper = typeWrapper;
                    ModuleData = moduleData;
                }

                public override string ToString()
                {
                    return DisplayName;
                }
            }
            
            /// <summary>
            /// Same shape as the type record, for action-list table entries.
            /// </summary>
            public class PCNActionListTypeMetadata_Flat
            {
                public PCNActionListTable TypeWrapper { get; private set; }

                public PCNModuleMeta ModuleData { get; private set; }
                public string DisplayName => ModuleData?.FriendlyName;

                public PCNActionListTypeMetadata_Flat(PCNActionListTable typeWrapper, PCNModuleMeta moduleData)
                {
                    TypeWrapper = typeWrapper;
                    ModuleData = moduleData;
                }

                public override string ToString()
                {
                    return DisplayName;
                }
            }

            /// <summary>
            /// Returns the first key whose friendly name equals the text, case-sensitive, or the
            /// default value when none does. The predicate reads PCNTypeMetadata again for each key
            /// tested, rebuilding the dictionary every time.
            /// </summary>
            public static PCNTypeWrapper ResolveByFriendlyName(string friendlyName)
            {
                return PCNTypeMetadata.Keys.FirstOrDefault(key => PCNTypeMetadata[key].FriendlyName.Equals(friendlyName));
            }
            
            public static PCNActionListTable ResolveActionListByFriendlyName(string friendlyName)
            {
                // Works like ResolveByFriendlyName over the action-list tables, also rebuilding
                // the dictionary for each key tested.
                return PCNActionListTablesMetadata.Keys.FirstOrDefault(key => PCNActionListTablesMetadata[key].FriendlyName.Equals(friendlyName));
            }
        }

        /// <summary>
        /// Internal lookup values compared with a recipient's InternalLookUpRecipient in
        /// SendInternalMessage and GetInternalRefContactItem.
        /// </summary>
        public const string INTERNAL_RECIPIENT_COMPANY_ACCOUNT_MANAGER = "COMPANY_ACCOUNT_MANAGER";
        public const string INTERNAL_RECIPIENT_ENGINEERS = "ENGINEERS";
        public const string INTERNAL_RECIPIENT_ENGINEER_PLANNING_ENGINEER = "EP_ENGINEER";
    }
}
