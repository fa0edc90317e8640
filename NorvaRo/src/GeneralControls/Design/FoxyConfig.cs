/*
 * Settings for setting up a grid's columns: a context string, a data type, default and excluded
 * field names, and two flags on how columns are found and created.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;

namespace NorvaRo.GeneralControls.Design
{
	public class FoxyConfig
	{
		public string Context { get; set; }
		public Type Type { get; set; }
		public List<string> DefaultFieldNames { get; set; }
		public List<string> ExcludedFieldNames { get; set; }
		public bool UseDefaultFieldsRatherThanRelfection { get; set; }
		public bool DoNotCreateNonExistingColumnsOnLoad { get; set; }
	}
}
