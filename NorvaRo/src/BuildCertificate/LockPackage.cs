/*
 * Holds the state for one lockable WPF control: a description, its certificate binding, a table
 * flag, a table column, an original property, and a delegate for building an element.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.Controls;

using System;
using System.Windows;
using SystemControl = System.Windows.Controls.Control;
using CertificateCore = Garrora.CertificateBuilder.Core.CertificateCore;


namespace NorvaRo.BuildCertificate
{
	public class LockPackage
	{
		public SystemControl Control { get; set; }
		public bool IsTable { get; set; }
		public string Description { get; set; }
		public CertificateProperty Binding { get; set; }

		public TableColumn TableColumn { get; set; }
		public CertificateCore.GarroraProperty OriginalProperty { get; set; }

		/// <summary>
		/// Takes a column and a property of the same types as TableColumn and OriginalProperty, and
		/// returns a FrameworkElement.
		/// </summary>
		public Func<TableColumn, CertificateCore.GarroraProperty, FrameworkElement> CreateControlFunc { get; set; }
	}

}
