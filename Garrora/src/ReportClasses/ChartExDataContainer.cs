/*
 * Stores a chart's series and arguments as XML bytes and rebuilds them. GetBytes serializes the
 * container with XmlSerializer, and CreateFromBuffer reads such bytes back. Each argument keeps
 * its property type as a short type name, because the Type property itself is ignored by the
 * serializer.
 */
using Core.Exceptions;
using System;
using System.Collections.Generic;

namespace Garrora.ReportClasses
{
	[Serializable()]
	public class ChartExDataArgument
	{
		public string __ArgumentPropertyName { get; set; }
		public string __ArgumentPropertyTypeName { get; set; }
		[System.Xml.Serialization.XmlIgnore]
		public Type __ArgumentPropertyType
		{
			get
			{
				// The stored name is resolved as a System type, e.g. Decimal resolves to
				// System.Decimal, and a name that does not resolve gives null.
				try
				{
					return Type.GetType("System." + __ArgumentPropertyTypeName);
				}
				catch
				{
					return null;
				}
			}
			set
			{
				// Only the short Name is kept, so the type must be in the System namespace to be
				// found again. A null value throws here.
				__ArgumentPropertyTypeName = value.Name;
			}
		}
		
		/// <summary>
		/// SeriesArgumentType exposes a public setter, so XmlSerializer writes the
		/// argument type and reads it back.
		/// </summary>
		public SeriesArgumentType __ArgumentType { get; set; }
	}

	[Serializable()]
	public class ChartExDataContainer
	{
		public SeriesInfo __Series { get; set; }
		public List<ChartExDataArgument> __Arguments { get; set; }

		public Byte[] GetBytes()
		{
			System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(ChartExDataContainer));
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			xmlSer.Serialize(ms, this);
			// ToArray returns only the bytes written, without unused trailing buffer space
			// after the XML.
			return ms.ToArray();

		}
		public static ChartExDataContainer CreateFromBuffer(byte[] buffer)
		{
			ChartExDataContainer retVal = null;
			// A null buffer gives null, and malformed XML makes Deserialize throw.
			if (buffer != null)
			{

				System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(ChartExDataContainer));
				retVal = xmlSer.Deserialize(new System.IO.MemoryStream(buffer)) as ChartExDataContainer;
			}
			return retVal;
		}
	}

	[Serializable()]
	public class SeriesArgumentType
	{
		private eSeriesArgumentType _argumentType;
		public eSeriesArgumentType ArgumentType { get { return this._argumentType; } set { this._argumentType = value; } }

		public SeriesArgumentType()
		{
		}
		public SeriesArgumentType(eSeriesArgumentType argumentType)
		{
			this._argumentType = argumentType;
		}

		public override string ToString()
		{
			if (this._argumentType == eSeriesArgumentType.Value)
			{
				return "Value";
			}
			else if (this._argumentType == eSeriesArgumentType.Qualitative)
			{
				return "Qualitative";
			}
			else
			{
				return "?";
			}
		}
	}
}
