/*
 * Maps the Connections element of a configuration section onto a typed collection of
 * ConnectionSectionElement items. The section reads and writes the collection through the base
 * indexer. The collection keys each element by its Name, so Remove takes a name, while the int
 * indexer and ToList work by position.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Garrora
{
	/// <summary>
	/// Element collections support for configuration files
	/// </summary>

	// ...within <connection.v4> in app.config as "<connection>" tag
	class TConnectionSection : ConfigurationSection
	{
		public TConnectionSection() : base() { }

		[ConfigurationProperty("Connections")]
		public TConnectionsCollection Connections
		{
			get
			{

				return (TConnectionsCollection)this["Connections"];
			}
			set
			{
				this["Connections"] = value;
			}
		}

	}

	// ...stores ConnectionSectionElement items in the TConnectionsCollection.
	[ConfigurationCollection(typeof(ConnectionSectionElement))]
	public class TConnectionsCollection : ConfigurationElementCollection
	{
		#region " constructor "
		public TConnectionsCollection() : base()
		{
			// empty constructor
		}
		/// <summary>
		/// Adds the items in list order through the same path as Add.
		/// </summary>
		public TConnectionsCollection(System.Collections.Generic.List<ConnectionSectionElement> pList) : base()
		{
			foreach (ConnectionSectionElement item in pList)
				this.Add(item);
		}
		#endregion
		#region " toList "
		public System.Collections.Generic.List<ConnectionSectionElement> ToList()
		{
			System.Collections.Generic.List<ConnectionSectionElement> l = new System.Collections.Generic.List<ConnectionSectionElement>();

			// Copies the elements in index order into a new list, so adding or removing list
			// entries does not change the collection.
			for (int cntr = 0; cntr < this.Count; cntr++)
				l.Add(this[cntr]);

			return l;
		}
		#endregion

		#region " overrides "
		protected override ConfigurationElement CreateNewElement()
		{
			return new ConnectionSectionElement();
		}

		/// <summary>
		/// The Name is the key that BaseRemove looks up in Remove.
		/// </summary>
		protected override Object GetElementKey(ConfigurationElement element)
		{
			return ((ConnectionSectionElement)element).Name;
		}

		// required to solve VS designed error
		public ConnectionSectionElement this[int idx]
		{
			get
			{
				return (ConnectionSectionElement)BaseGet(idx);
			}
		}
		#endregion

		#region " public collection methods "
		public void Add(ConnectionSectionElement pNewElement)
		{
			BaseAdd(pNewElement);
		}

		public void Clear()
		{
			BaseClear();
		}

		public void Remove(string pElementKey)
		{
			BaseRemove(pElementKey);
		}
		#endregion
	}
}
