/*
 * Defines a tag list (TagModel) of TagItem entries that is stored as JSON, with each tag naming a
 * property path on the data type held in Type. Load reads a model from a file path, recording
 * FileName, or from UTF-8 bytes, optionally running Validate. Save writes the model back and
 * builds a file name from Title and TypeFriendly when none is set. Validate resolves ObjectType by
 * reflection, creates an instance of it and reads each tag's path through PrintDataBinder to
 * record the runtime type of the value. Change notification and dirty tracking come from BaseItem.
 */
using Garrora.Print.Binders;
using Garrora.Printing;
using Core.Infrastructure;
using DevExpress.XtraEditors;
using Invoke.Data;
using Invoke.Dialogs;
using Invoke.Fields.Types;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Serializers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Garrora.CertificateBuilder.Core.Network
{
	/// <summary>
	/// One tag entry: Validate reads the property path in Tag and overwrites Type with the full
	/// type name of the value it finds, and every setter raises OnPropertyChanged with its own
	/// property name.
	/// </summary>
	public class TagItem : BaseItem
	{
		#region "Properties"
		private string _Tag;
		public string Tag
		{
			get { return _Tag; }
			set { _Tag = value; OnPropertyChanged("Tag"); }
		}

		private string _Title;
		public string Title
		{
			get { return _Title; }
			set { _Title = value; OnPropertyChanged("Title"); }
		}

		private string _Description;
		public string Description
		{
			get { return _Description; }
			set { _Description = value; OnPropertyChanged("Description"); }
		}

		private string _Type;
		public string Type
		{
			get { return _Type; }
			set { _Type = value; OnPropertyChanged("Type"); }
		}

		private bool _TableDefault;
		public bool TableDefault
		{
			get { return _TableDefault; }
			set { _TableDefault = value; OnPropertyChanged("TableDefault"); }
		}

		/// <summary>
		/// Starts as an empty string rather than null, so an ungrouped tag reads "" until it is
		/// assigned.
		/// </summary>
		private string _Group = string.Empty;
		public string Group
		{
			get { return _Group; }
			set { _Group = value; OnPropertyChanged("Group"); }
		}
		#endregion
	}

	public class TagModel : BaseItem
	{
		#region "Members"
		public bool LoadedFromServer { get; set; }
		private string _Filename;
		/// <summary>
		/// FileName is left out of the JSON, so it exists only in memory: Load(string) sets it to
		/// the path it read, and Save builds it from the title when it is empty.
		/// </summary>
		[JsonIgnore]
		public string FileName
		{
			get { return _Filename; }
			set { _Filename = value; OnPropertyChanged("FileName"); }
		}

		private string _Type = string.Empty;
		public string Type
		{
			get { return _Type; }
			set { _Type = value; OnPropertyChanged("Type"); }
		}

		[JsonIgnore]
		public string TypeFriendly
		{
			// Strips the namespace prefixes, e.g. "Garrora.Data.TOrder" gives "Order" and
			// "Garrora.Containers.Box" gives "Box"; a null Type throws here.
			get { return _Type.Replace("Garrora.Data.T", "").Replace("Garrora.Containers.", ""); }
		}

		private string _Title;
		public string Title
		{
			get { return _Title; }
			set { _Title = value; OnPropertyChanged("Title");  IsDirty = true; }
		}

		private List<TagItem> _Tags = new List<TagItem>();
		public List<TagItem> Tags
		{
			get { return _Tags; }
			set { _Tags = value; }
		}
		#endregion

		#region "Methods"

		/// <summary>
		/// Generates the absolute filename given a directory
		/// </summary>
		/// <param name="directory"></param>
		/// <returns></returns>
		public string AbsFileName(string directory)
		{
			return Path.Combine(directory, FileName);
		}
		private Type _ObjectType;

		[JsonIgnore]
		public Type ObjectType
		{
			get
			{

				if (_ObjectType == null)
				{
					// Qualifies the name with the Core assembly; with throwOnError true an
					// unresolvable name throws, and a resolved type is cached so the lookup runs
					// once.
					_ObjectType = System.Type.GetType(string.Format("{0}, Core", Type), true);
				}
				return _ObjectType;
			}
		}

		[JsonIgnore]
		public override bool IsDirty
		{
			get
			{
				if (base.IsDirty)
				{
					return true;
				}


				// The model also counts as dirty when any single tag is dirty, so editing a tag
				// marks the whole file as changed.
				return Tags.FindAll(o => o.IsDirty).Count > 0;
			}
		}

/// <summary>
/// Adds a collection of tags
/// </summary>
/// <param name="items"></param>
		public void Add(List<TagItem> items)
		{
			foreach (TagItem i in items)
			{
				// Each single Add raises its own "Tags" notification, and the loop is followed by
				// one more.
				Add(i);
			}

			OnPropertyChanged("Tags");
		}

/// <summary>
/// Adds a single tag item
/// </summary>
/// <param name="item"></param>
		public void Add(TagItem item)
		{
			Tags.Add(item);
			OnPropertyChanged("Tags");
		}

		public static TagModel Load(string filename)
		{
			// A JSON null literal deserialises to null, and that case is replaced with an empty
			// model.
			var model =  JsonConvert.DeserializeObject<TagModel>(File.ReadAllText(filename));

			if (model == null)
			{
				model = new TagModel();
			}

			model.FileName = filename;

			return model;
		}

		public static TagModel Load(byte[] data, bool validate = true)
		{
			var model = JsonConvert.DeserializeObject<TagModel>(Encoding.UTF8.GetString(data));

			// Byte loading leaves FileName unset, and Validate runs only when the content produced
			// a model.
			if (model == null)
			{
				model = new TagModel();
			}
			else if (validate)  model.Validate();

			return model;
		}

		/// <summary>
		/// Validates that all the tags are correct and updates the values 
		/// </summary>
		public void Validate()
		{
			var properties = TypeDescriptor.GetProperties(ObjectType);

			// Instance a non-null object of the correct type
			var instance = Activator.CreateInstance(ObjectType);
			// Each "IDX" in a path becomes "0", so an indexed path is read at its first element,
			// and a tag whose path cannot be read, or reads null, keeps its existing Type.
			foreach (TagItem tag in Tags)
			{
				// Take off the index magic 
				string propertyname = tag.Tag.Replace("IDX", "0");

				try
				{
					var value = PrintDataBinder.GetPropertyValue(propertyname, instance);
					if (value != null)
						tag.Type = value.GetType().FullName;
				}
				catch
				{

				}

				
			}
		}


		/// <summary>
		/// Serialises the json to a file in the given directory
		/// </summary>
		/// <param name="tagDirectory"></param>
		public void Save(string tagDirectory)
		{
			if (!string.IsNullOrEmpty(FileName))
			{
				// After Load(string) FileName is an absolute path, and Path.Combine then returns
				// it unchanged, ignoring tagDirectory.
				File.WriteAllText(Path.Combine(tagDirectory, FileName), JsonConvert.SerializeObject(this));
			}
			else
			{
				// Generate the filename from the tilte
				FileName = string.Format("{0}_{1}.ctag", Title, TypeFriendly);
				// For Title "Invoice" and Type "Garrora.Data.TOrder" the name becomes
				// "Invoice_Order.ctag", and this second call writes through the branch above.
				Save(tagDirectory);
			}
		}
		#endregion
	}
}
