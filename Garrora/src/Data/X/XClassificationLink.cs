/*
 * Maps a link row that ties a classification to a foreign record, and turns the typed user-value
 * columns into one value. LoadDataSpecific copies columns into properties by ordinal.
 * Classification is set by other code in the assembly, and ParentClassification is read through
 * it. UserValue uses the parent's ClassificationType, FreeType and FreeNumericFormat to choose
 * which column to return, and UserValueAsText renders that choice as a string.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data.X
{
	public class XClassificationLink : Garrora.Data.X.XBase
	{
		protected override String GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(Garrora.Data.TClassificationLink)].DatabaseTable; } }
		[XField("Key")] public String Key { get; private set; }
		[XField("ForeignID")] public Int32 ForeignID { get; private set; }
        [XField("ForeignGrouping")] public Int32 ForeignGrouping { get; private set; }
        [XField("ForeignTable")] public String ForeignTable { get; private set; }
		[XField("ClassificationID")] public Int32 ClassificationID { get; private set; }
		[XField("UserValueText")] public String UserValueText { get; private set; }
		[XField("UserValueNumber")] public Decimal? UserValueNumber { get; private set; }
		[XField("UserValueYesNo")] public Boolean? UserValueYesNo { get; private set; }
		[XField("UserValueDateTime")] public DateTime? UserValueDateTime { get; private set; }
		[XField("UserValueMemo_HTML")] public String UserValueMemo_HTML { get; private set; }
		[XField("UserValueMemo_PlainText")] public String UserValueMemo_PlainText { get; private set; }
		
		public XClassification Classification { get; internal set; }

		[XPropertyDependency("ParentID", new String[] { "Description", "ClassificationType", "FreeType", "FreeNumericFormat", "AllowUserValues", "Internal", "ParentClassifications", "ReadOnly", "DefaultValue" })]
		public Int32 ClassificationThing
		{
			get
			{
				// Always 0, whatever the row holds.
				return 0;
			}
		}


		/// <summary>
		/// Null when either Classification or its parent is null, so a non-null result also means
		/// Classification is set.
		/// </summary>
		public XClassification ParentClassification { get { return this.Classification == null ? null : this.Classification.ParentClassification; } }

		public String UserValueAsText
		{
			get
			{
				// A null here can mean a missing parent classification or an empty typed column,
				// and both give "".
				if (this.UserValue == null)
				{
					return "";
				} else
				{
					// ToString uses the current culture, so dates and decimals are formatted for
					// the running thread; a Boolean gives "True" or "False".
					return this.UserValue.ToString();
				}
			}
		}
		public object UserValue
		{
			get
			{
                Object ret = null;
				// Without a parent classification the type cannot be known, so the result stays
				// null.
				if (this.ParentClassification != null)
				{
					if (this.ParentClassification.ClassificationType == "Free" || this.ParentClassification.ClassificationType == "FreeMulti")
					{
						if (this.ParentClassification.FreeType == "DateTime")
						{
							ret = this.UserValueDateTime;
						} else if (this.ParentClassification.FreeType == "Number")
						{
							if (this.ParentClassification.FreeNumericFormat == "Currency")
							{
								// Currency and Decimal both give a boxed decimal, and a null
								// column stays null.
								ret = this.UserValueNumber==null?null:(Object)Convert.ToDecimal(this.UserValueNumber);
							} else if (this.ParentClassification.FreeNumericFormat == "Decimal")
							{
                                ret = this.UserValueNumber == null ? null : (Object)Convert.ToDecimal(this.UserValueNumber);
							} else if (this.ParentClassification.FreeNumericFormat == "WholeNumber")
							{
                                // Convert.ToInt32 rounds to the nearest whole number with ties to
                                // even, so 2.5 gives 2 and 3.5 gives 4; values beyond Int32's
                                // range throw OverflowException.
                                ret = this.UserValueNumber == null ? null : (Object)Convert.ToInt32(this.UserValueNumber);
							} else
							{
                                // An unrecognised format returns the nullable decimal as stored.
                                ret = this.UserValueNumber;
							}
						} else if (this.ParentClassification.FreeType == "YesNo")
						{
							ret = this.UserValueYesNo;
						} else if (this.ParentClassification.FreeType == "MemoText")
						{
							// Memo types return the HTML column, not UserValueMemo_PlainText.
							ret = this.UserValueMemo_HTML;
						} else
						{
                            // Any other FreeType falls back to UserValueText.
                            ret = this.UserValueText;
						}
					} else
					{
						// For non-free types the value is the linked classification itself. A link
						// whose ClassificationID equals the parent's ID has no child chosen, so it
						// shows as empty.
						if (this.ClassificationID == this.ParentClassification.ID)
						{
							return "";
						}
                        // Classification cannot be null here, because a non-null
                        // ParentClassification is read through it.
                        return this.Classification.Description;
					}
				}
                return ret;
			}
		}

		[XPropertyDependency("Classification", new String[] { "InternalIdentifier" })]
		public String ClassificationInternalIdentifier
		{
			get
			{
				// Returns "" rather than null when no classification is attached; an attached one
				// can still give null.
				if (this.Classification == null)
				{
					return "";
				}
				else
				{
					return this.Classification.InternalIdentifier;
				}
			}
		}

		public override Garrora.Search.TSearch GetSearchObject() { return new Search.TClassificationLinkSearch(); }

		internal override void BuildResultSpecific(String path, XStuff stuff)
		{
		}

		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem item in nonXBaseFieldItems)
			{
				switch (item.FieldName)
				{

					case ("Key"):
						this.Key = XAssignValue(this.Key, dr[item.Ordinal]);
						break;
					case ("ForeignID"):
						this.ForeignID = XAssignValue(this.ForeignID, dr[item.Ordinal]);
						break;
					case ("ForeignGrouping"):
						this.ForeignGrouping = XAssignValue(this.ForeignGrouping, dr[item.Ordinal]);
						break;
					case ("ForeignTable"):
						this.ForeignTable = XAssignValue(this.ForeignTable, dr[item.Ordinal]);
						break;
					case ("ClassificationID"):
						this.ClassificationID = XAssignValue(this.ClassificationID, dr[item.Ordinal]);
						break;
					case ("UserValueText"):
						this.UserValueText = XAssignValue(this.UserValueText, dr[item.Ordinal]);
						break;
					case ("UserValueNumber"):
						this.UserValueNumber = XAssignValue(this.UserValueNumber, dr[item.Ordinal]);
						break;
					case ("UserValueYesNo"):
						this.UserValueYesNo = XAssignValue(this.UserValueYesNo, dr[item.Ordinal]);
						break;
					case ("UserValueDateTime"):
						this.UserValueDateTime = XAssignValue(this.UserValueDateTime, dr[item.Ordinal]);
						break;
					case ("UserValueMemo_HTML"):
						this.UserValueMemo_HTML = XAssignValue(this.UserValueMemo_HTML, dr[item.Ordinal]);
						break;
					case ("UserValueMemo_PlainText"):
						this.UserValueMemo_PlainText = XAssignValue(this.UserValueMemo_PlainText, dr[item.Ordinal]);
						break;
				}
			}
		}

	}

}
