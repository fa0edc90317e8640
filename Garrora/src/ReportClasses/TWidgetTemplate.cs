/*
 * Holds a widget's settings (report bytes, title, hex colour, value, widget and custom type codes,
 * and a UID) and round-trips them through XmlSerializer. Save writes the XML to a file, and the
 * two Load overloads read it back from a file or from a byte array.
 */
using Garrora.Controls.Schedule;
using Garrora.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Garrora.ReportClasses
{
	/// <summary>
	/// Class for XML serialisation of widget templates.
	/// </summary>
	[Serializable]
	public class TWidgetTemplate
	{
		/// <summary>
		/// XmlSerializer writes a byte array as base64 text in the XML.
		/// </summary>
		public byte[] ReportData { get; set; }

		private int _ValueType;
		public int ValueType
		{
			set
			{
				_ValueType = value;
			}
			get
			{
				return _ValueType;
			}
		}

		private string _Title;
		public string Title
		{
			set
			{
				_Title = value;
			}
			get
			{
				return _Title;
			}
		}
		private string _HexColour;
		public string HexColour
		{
			set
			{
				_HexColour = value;
			}
			get
			{
				return _HexColour;
			}
		}

		private int _WidgetType;
		public int WidgetType
		{
			set
			{
				_WidgetType = value;
			}
			get
			{
				return _WidgetType;
			}
		}

		private int _CustomTypeID;
		public int CustomTypeID
		{
			set
			{
				_CustomTypeID = value;
			}
			get
			{
				return _CustomTypeID;
			}
		}

		public string UID { get; set; }

		/// <summary>
		/// Save the widget to the specified filename.
		/// </summary>
		/// <param name="filename"></param>
		public void Save(string filename)
		{
			// An existing file is truncated and overwritten; otherwise CreateNew creates it.
			FileMode Mode = System.IO.File.Exists(filename) ? System.IO.FileMode.Truncate : System.IO.FileMode.CreateNew;
			XmlSerializer xs = new XmlSerializer(typeof(TWidgetTemplate));
			using (System.IO.FileStream fs = new System.IO.FileStream(filename, Mode))
			{
				xs.Serialize(fs, this);
			}
		}

		/// <summary>
		/// Load a widget from the specified filename
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static TWidgetTemplate Load(string filename)
		{
			TWidgetTemplate result = null;
			// Open throws if the file does not exist.
			FileMode Mode = FileMode.Open;

			XmlSerializer xs = new XmlSerializer(typeof(TWidgetTemplate));
			using (System.IO.FileStream fs = new System.IO.FileStream(filename, Mode))
			{
				result = xs.Deserialize(fs) as TWidgetTemplate;
			}

			return result;
		}

		/// <summary>
		/// Load a widget from the specified serialised data.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static TWidgetTemplate Load(byte[] data)
		{
			TWidgetTemplate result = null;

			XmlSerializer xs = new XmlSerializer(typeof(TWidgetTemplate));
			// The array must hold the same XML that Save writes, and it is read from its first
			// byte.
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data))
			{
				result = xs.Deserialize(ms) as TWidgetTemplate;
			}

			return result;
		}
	}
}
