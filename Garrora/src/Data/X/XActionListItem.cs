/*
 * Maps one checklist item row into read-only properties and turns its stored answer into a typed
 * value. LoadDataSpecific copies each requested column into its property. FreeType then drives two
 * separate decisions: FreeTypeEnum and IsUserValue test it as an enum against
 * TActionListItem.UserValueTypes, while UserValue matches it as a plain string to pick one
 * UserValue column. Answer combines the two, returning UserValue when IsUserValue is true and
 * AnswerAsString otherwise, and UserValueAsText turns UserValue into display text.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Search;

namespace Garrora.Data.X
{
    /// <summary>
    /// One checklist item. FreeType chooses which UserValue column holds the typed answer.
    /// </summary>
    public class XActionListItem : XBase
    {
        /// <summary>
        /// The table name comes from the metadata registered for TActionListItem, so this class
        /// reads the table that type describes.
        /// </summary>
        protected override string GetDatabaseTableName { get { return  TConst.ObjectMetadata[typeof(TActionListItem)].DatabaseTable; } }
        public override TSearch GetSearchObject()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Every setter is private, so values arrive only through LoadDataSpecific, matched to the
        /// column names in these XField attributes.
        /// </summary>
        [XField("Complete")]
        public bool Complete { get; private set; }
        [XField("Description")]
        public string Description { get; private set; }
        [XField("IsQuestion")]
        public bool IsQuestion { get; private set; }
        /// <summary>
        /// Returns the typed user value when FreeType is a user-value type, and the stored answer
        /// text otherwise.
        /// </summary>
        [XPropertyDependency("this", nameof(AnswerAsString), nameof(IsUserValue), nameof(UserValue))]
        public object Answer
        {
            get
            {
                // IsUserValue and UserValue test FreeType in different ways. A FreeType that
                // parses to a member of UserValueTypes but is not one of UserValue's four strings
                // makes Answer return UserValueText.
                if (IsUserValue)
                    return UserValue;
                else
                    return AnswerAsString;
            }
        }
        [XField("Answer")]
        public string AnswerAsString { get; private set; }
        [XField("CompletePercent")]
        public int CompletePercent { get; private set; }
        [XField("LinkItemID")]
        public int LinkItemID { get; private set; }
        [XField("TemplateID")]
        public int TemplateID { get; private set; }

        /// <summary>
        /// The dependency names only FreeType, because IsUserValue is computed from it on every
        /// read.
        /// </summary>
        [XPropertyDependency("this", nameof(FreeType))]
        public bool IsUserValue
        {
            get
            {
                // An unrecognised FreeType maps to UserValue_None, so IsUserValue follows whether
                // UserValueTypes contains that member.
                return TActionListItem.UserValueTypes.Contains(FreeTypeEnum);
            }
            // The empty setter discards any assignment, so the value always comes from FreeType.
            private set { }
        }

        /// <summary>
        /// Has no XField attribute and no backing field. It is parsed again from FreeType on each
        /// read, so it always agrees with the loaded string.
        /// </summary>
        public TActionListItemLink.eLinkType FreeTypeEnum
        {
            get
            {
                TActionListItemLink.eLinkType enumVal;
                // Enum.TryParse also accepts numeric strings and is case-sensitive here. A null or
                // unknown value falls back to UserValue_None.
                if (Enum.TryParse<TActionListItemLink.eLinkType>(FreeType, out enumVal))
                    return enumVal;
                else
                    return TActionListItemLink.eLinkType.UserValue_None;
            }
        }

        [XField("FreeType")]
        public string FreeType { get; private set; }

        [XField("UserValueText")]
        public string UserValueText { get; private set; }
        [XField("UserValueNumber")]
        public decimal? UserValueNumber { get; private set; }
        [XField("UserValueYesNo")]
        public bool? UserValueYesNo { get; private set; }
        [XField("UserValueDateTime")]
        public DateTime? UserValueDateTime { get; private set; }
        [XField("UserValueMemo_HTML")]
        public string UserValueMemo_HTML { get; private set; }
        [XField("UserValueMemo_PlainText")]
        public string UserValueMemo_PlainText { get; private set; }

        /// <summary>
        /// Returns an empty string when the value is null; otherwise it uses ToString, whose output
        /// follows the current culture for dates and numbers.
        /// </summary>
        public string UserValueAsText
        {
            get
            {
                // For example, FreeType "YesNo" with UserValueYesNo true gives the boxed bool true
                // and the text "True". A null nullable column boxes to null and gives "".
                if (UserValue != null)
                    return UserValue.ToString();
                else
                    return "";
            }
        }

        /// <summary>
        /// A nullable column boxes either to null or to its plain value type, so callers get null,
        /// DateTime, decimal, bool or string, never a Nullable wrapper.
        /// </summary>
        public object UserValue
        {
            get
            {
                object returnValue = null;
                // The matches on FreeType are exact and case-sensitive. Any other value, including
                // null, reads UserValueText.
                if (FreeType == "DateTime")
                {
                    returnValue = UserValueDateTime;
                }
                else if (FreeType == "Number")
                {
                    // The null check matters because Convert.ToDecimal returns 0 for a null
                    // argument, which would turn an empty number answer into 0.
                    if (UserValueNumber == null)
                        returnValue = null;
                    else
                        returnValue = Convert.ToDecimal(UserValueNumber);
                }
                else if (FreeType == "YesNo")
                {
                    returnValue = UserValueYesNo;
                }
                else if (FreeType == "MemoText")
                {
                    // A MemoText answer returns the HTML column, not the plain-text one.
                    returnValue = UserValueMemo_HTML;
                }
                else
                {
                    returnValue = UserValueText;
                }
                return returnValue;
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            
        }

        /// <summary>
        /// Walks only the columns the query requested. A column missing from nonXBaseFieldItems
        /// leaves its property unchanged, and a field name with no matching case is ignored.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var field in nonXBaseFieldItems)
            {
                // The cases use nameof, so each one matches the property's own name. Renaming a
                // property without renaming its column would stop that column from loading.
                switch (field.FieldName)
                {
                    case nameof(Complete):
                        Complete = XBase.XAssignValue(Complete, dr[field.Ordinal]);
                        break;
                    case nameof(Description):
                        Description = XBase.XAssignValue(Description, dr[field.Ordinal]);
                        break;
                    case nameof(IsQuestion):
                        IsQuestion = XBase.XAssignValue(IsQuestion, dr[field.Ordinal]);
                        break;
                    // The column is named "Answer" but fills AnswerAsString, because Answer is a
                    // computed property.
                    case "Answer":
                        AnswerAsString = XBase.XAssignValue(AnswerAsString, dr[field.Ordinal]);
                        break;
                    case nameof(CompletePercent):
                        CompletePercent = XBase.XAssignValue(CompletePercent, dr[field.Ordinal]);
                        break;
                    case nameof(LinkItemID):
                        LinkItemID = XBase.XAssignValue(LinkItemID, dr[field.Ordinal]);
                        break;
                    case nameof(TemplateID):
                        TemplateID = XBase.XAssignValue(TemplateID, dr[field.Ordinal]);
                        break;
                    // If this column is not selected on a fresh instance, FreeType stays null.
                    // FreeTypeEnum then becomes UserValue_None, and UserValue reads UserValueText.
                    case nameof(FreeType):
                        FreeType = XBase.XAssignValue(FreeType, dr[field.Ordinal]);
                        break;
                    case nameof(UserValueText):
                        UserValueText = XBase.XAssignValue(UserValueText, dr[field.Ordinal]);
                        break;
                    case nameof(UserValueNumber):
                        UserValueNumber = XBase.XAssignValue(UserValueNumber, dr[field.Ordinal]);
                        break;
                    case nameof(UserValueYesNo):
                        UserValueYesNo = XBase.XAssignValue(UserValueYesNo, dr[field.Ordinal]);
                        break;
                    case nameof(UserValueDateTime):
                        UserValueDateTime = XBase.XAssignValue(UserValueDateTime, dr[field.Ordinal]);
                        break;
                    case nameof(UserValueMemo_HTML):
                        UserValueMemo_HTML = XBase.XAssignValue(UserValueMemo_HTML, dr[field.Ordinal]);
                        break;
                    case nameof(UserValueMemo_PlainText):
                        UserValueMemo_PlainText = XBase.XAssignValue(UserValueMemo_PlainText, dr[field.Ordinal]);
                        break;
                }
            }
        }
    }
}
