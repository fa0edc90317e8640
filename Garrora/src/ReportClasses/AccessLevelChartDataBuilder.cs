/*
 * Turns a list of summary report rows into chart series. For each series value of a supported
 * numeric type it creates one ChartDataPointContainer and fills it with one ChartDataPoint per
 * row. The container's BindingXAxis and BindingYAxis name the ChartDataPoint properties that hold
 * each point's X and Y, and each point fills only those. X values come from the argument
 * properties, read either off a row's FirstObject or from its ClassificationGroupProperties
 * grouping results. Y values come from the row's aggregate results or from a plain property of the
 * row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Core.Exceptions;

namespace Garrora.ReportClasses
{
    public class ChartDataBuilderBase
    {
        /// <summary>
        /// Only int, decimal and their nullable forms pass, so a series value of any other type
        /// gets no container in BuildChartData.
        /// </summary>
        public static bool ValueTypeSupported(Type t)
        {
            List<Type> sups = new List<Type>();
            sups.Add(typeof(int));
			sups.Add(typeof(int?));
			sups.Add(typeof(decimal));
			sups.Add(typeof(decimal?));
			return sups.Contains(t);
        }
    }

	public class ChartDataBuilder<T> : ChartDataBuilderBase where T : IXSummaryReport, new()
	{
		/// <summary>
		/// Rows are read through TypeDescriptor and reflection, so their property names must match
		/// the argument names and each series value's PropertyName. ArgumentPropertyNames and
		/// __ArgumentGroupingOptions are read in parallel by index, while ArgumentPropertyTypes and
		/// ArgumentTypes are read only at index 0.
		/// </summary>
		public List<ChartDataPointContainer> BuildChartData(IList list, SeriesInfo Series, List<string> ArgumentPropertyNames, List<Type> ArgumentPropertyTypes, List<SeriesArgumentType> ArgumentTypes, List<PropertyContainer.eGroupingOption> __ArgumentGroupingOptions, bool combineClassifications)
		{
			List<ChartDataPointContainer> outList = new List<ChartDataPointContainer>();
			foreach (var sv in Series.SeriesValues)
			{
				if (ValueTypeSupported(sv.PropertyType))
				{
					PropertyContainer.eAggregateFunctionType af = sv.AggregateFunction;

					ChartDataPointContainer bpc = new ChartDataPointContainer(sv);
					// The generic path plots a single argument of the Value kind on its own typed
					// X axis. Several arguments, a qualitative argument, or a classification
					// argument while combineClassifications is set all give a joined text label
					// instead.
					bool useGenericImpl = (ArgumentTypes.Count == 1 && ArgumentTypes[0].ArgumentType == eSeriesArgumentType.Value && (!combineClassifications || ( !ArgumentPropertyNames[0].StartsWith("ClassificationGroupProperties."))));

					if (useGenericImpl)
					{
						if (ArgumentPropertyTypes[0] == typeof(int))
						{
							bpc.BindingXAxis = "valueIntegerXaxis";
						}
						else if (ArgumentPropertyTypes[0] == typeof(int?))
						{
							bpc.BindingXAxis = "valueIntegerXaxisNullable";
						}
						else if (ArgumentPropertyTypes[0] == typeof(decimal))
						{
							bpc.BindingXAxis = "valueDecimalXaxis";
						}
						else if (ArgumentPropertyTypes[0] == typeof(decimal?))
						{
							bpc.BindingXAxis = "valueDecimalXaxisNullable";
						}
						else
						{
							// A Value argument of a non-numeric type, such as a string or
							// DateTime, is plotted by labelValue.ToString() in label, without the
							// date grouping format.
							bpc.BindingXAxis = "label";
						}
					}
					else
					{
						bpc.BindingXAxis = "label";
					}

					Type valueType = sv.PropertyType;

					// ValueTypeSupported has already limited valueType to these four types, so one
					// branch always sets BindingYAxis.
					if (valueType == typeof(int))
					{
						bpc.BindingYAxis = "valueInteger";
					}
					else if (valueType == typeof(int?))
					{
						bpc.BindingYAxis = "valueIntegerNullable";
					}
					else if (valueType == typeof(decimal))
					{
						bpc.BindingYAxis = "valueDecimal";
					}
					else if (valueType == typeof(decimal?))
					{
						bpc.BindingYAxis = "valueDecimalNullable";
					}

					outList.Add(bpc);


					foreach (object item in list)
					{
						bool allOk = true;
						ChartDataPoint dp = new ChartDataPoint();
						List<string> labels = new List<string>();
						// Descriptors are taken from each row, so rows of different types in one
						// list are each read by their own properties.
						PropertyDescriptorCollection cpds = TypeDescriptor.GetProperties(item);
						object labelValue = null;
						// Every argument name is checked against every top-level descriptor of the
						// row, and a name that matches nothing adds no label part.
						for (int i = 0; i < ArgumentPropertyNames.Count; i += 1)
						{
							string propertyName = ArgumentPropertyNames[i];
							bool classificationProperty = (propertyName.StartsWith("ClassificationGroupProperties."));

							foreach (PropertyDescriptor pd in cpds)
							{
								if (classificationProperty && pd.Name == "ClassificationGroupProperties")
								{
									XReportSuperObjectClassificationGroupingContainer<T> inner = pd.GetValue(item) as XReportSuperObjectClassificationGroupingContainer<T>;
									if (inner != null)
									{
										foreach (Tuple<XReportGroupingSpecBase, object> innerItem in inner.GroupingResults.GroupingSpecsAndValues)
										{
											if (innerItem.Item1 is XReportClassificationGroupingSpec)
											{
												// A classification argument name has the form
												// ClassificationGroupProperties.<property
												// name>_<classification ID>, e.g.
												// ClassificationGroupProperties.Region_7 for
												// property Region and classification 7.
												if ("ClassificationGroupProperties." + ((XReportClassificationGroupingSpec)innerItem.Item1).Property.Name + "_" + ((XReportClassificationGroupingSpec)innerItem.Item1).Classification.ID.ToString() == propertyName)
												{
													string valString = innerItem.Item2 == null ? "" : innerItem.Item2.ToString();
													// With one argument the bare value is the label
													// part. With several, each part is prefixed by its
													// column description, e.g. Region:North.
													if (ArgumentPropertyNames.Count == 1)
													{
														labels.Add(valString);
													}
													else
													{
														labels.Add(((XReportClassificationGroupingSpec)innerItem.Item1).PropertyContainer.Description + ":" + valString);
													}
													if (useGenericImpl)
													{
														labelValue = innerItem.Item2;
													}
												}
											}
										}
									}
								}
								else if (!classificationProperty && pd.Name == "FirstObject")
								{
									// Plain arguments are looked up by name on the object returned
									// by the row's FirstObject property.
									PropertyDescriptorCollection innerpds = TypeDescriptor.GetProperties(pd.GetValue(item));
									foreach (PropertyDescriptor pdInner in innerpds)
									{
										if (pdInner.Name == propertyName)
										{
											object val = pdInner.GetValue(pd.GetValue(item));
											// DateTime values are formatted by the grouping option
											// at the same index, e.g. 5 March 2021 gives 2021 Mar
											// under YearAndMonth in an English culture, and the
											// short date pattern when no date grouping is set.
											if (val is DateTime)
											{
												// Day grouping adds the day to the year and month label,
												// so points from one month get distinct labels.
												if (__ArgumentGroupingOptions[i] == PropertyContainer.eGroupingOption.YearAndMonthAndDay)
												{
													labels.Add(((DateTime)val).ToString("yyyy MMM dd"));
												}
												else if (__ArgumentGroupingOptions[i] == PropertyContainer.eGroupingOption.YearAndMonth)
												{
													labels.Add(((DateTime)val).ToString("yyyy MMM"));
												}
												else if (__ArgumentGroupingOptions[i] == PropertyContainer.eGroupingOption.Year)
												{
													labels.Add(((DateTime)val).ToString("yyyy"));
												}
												else
												{
													labels.Add(((DateTime)val).ToString("d"));
												}
											}
											else if (val != null && val.ToString() != "")
											{
												// Null and empty values add no label part, so they
												// drop out of the joined label.
												labels.Add(val.ToString());
											}

											// When several properties match, the last one read
											// wins.
											if (useGenericImpl)
											{
												labelValue = val;
											}
										}

									}
								}
							}
						}
						if (useGenericImpl)
						{
							// Unboxing needs the exact boxed type, so the argument value must be
							// an int here and a decimal below. Null becomes 0 on the non-nullable
							// axes.
							if (ArgumentPropertyTypes[0] == typeof(int))
							{
								dp.valueIntegerXaxis = labelValue == null ? 0 : (int)labelValue;
							}
							else if (ArgumentPropertyTypes[0] == typeof(int?))
							{
								dp.valueIntegerXaxisNullable = (int?)labelValue;
							}
							else if (ArgumentPropertyTypes[0] == typeof(decimal))
							{
								dp.valueDecimalXaxis = labelValue == null ? 0 : (decimal)labelValue;
							}
							else if (ArgumentPropertyTypes[0] == typeof(decimal?))
							{
								dp.valueDecimalXaxisNullable = (decimal?)labelValue;
							}
							else
							{
								dp.label = (labelValue == null ? "" : labelValue.ToString());
							}
						}
						else
						{
							StringBuilder labelBuilder = new StringBuilder();
							foreach (string s in labels)
							{
								// Parts are joined with " / ", e.g. 2021 Mar and North give 2021
								// Mar / North.
								labelBuilder.Append(labelBuilder.Length == 0 ? s : " / " + s);
							}
							dp.label = labelBuilder.ToString();
							// A row with no label parts still gets a visible category.
							if (dp.label == "")
							{
								dp.label = "<blank>";
							}
							if (!string.IsNullOrEmpty(dp.label) && dp.label.StartsWith("__MONTH"))
							{
								dp.label = dp.label.Substring(10, dp.label.Length - 10);
							}
						}
						object value = null;

						// Aggregated rows look up the value in their aggregate results under the
						// function and property name, e.g. SUM_Amount for SUM of Amount. Other
						// rows read the property directly, and a missing property leaves the value
						// null.
						if (item is XGenericSummaryReportBase && af != PropertyContainer.eAggregateFunctionType.None)
						{
							XReportSuperObjectAggregateContainerBase agc = ((XGenericSummaryReportBase)item).GetAggContainer();
							GroupingResultListBase grl = agc.GetNonGenericResultsList();
							value = grl.GetValue(sv.PropertyType, af.ToString() + "_" + sv.PropertyName);
						}
						else
						{
							System.Reflection.PropertyInfo pi = item.GetType().GetProperty(sv.PropertyName);
							if (pi != null)
							{
								value = pi.GetValue(item, null);
							}
						}

						// Null becomes 0 on non-nullable axes and stays null on nullable ones. As
						// above, the casts need the boxed type to match exactly.
						if (valueType == typeof(int))
						{
							dp.valueInteger = (int)(value ?? 0);
						}
						else if (valueType == typeof(decimal))
						{
							dp.valueDecimal = (decimal)(value ?? 0m);
						}
						else if (valueType == typeof(int?))
						{
							dp.valueIntegerNullable = (int?)value;
						}
						else if (valueType == typeof(decimal?))
						{
							dp.valueDecimalNullable = (decimal?)value;
						}

						if (allOk)
						{
							bpc.DataPoints.Add(dp);
						}

					}

				}

			}

			return outList;

		}
	}

}
