using System;
using System.Collections;

namespace Garrora.HTMLParser
{
	/// <summary>
	/// Summary description for Attribute.
	/// </summary>
	public class TAttribute : ICloneable
	{

		private string _name;
		private string _value;
		/// <summary>
		/// '\0' means no quote character, and BuildTag writes the delimiter only when it is
		/// non-zero.
		/// </summary>
		private char _delimiter;


		public string Name
		{
			get{return this._name;}
			set{this._name = value;}
		}


		public string Value
		{
			get{return this._value;}
			set{this._value = value;}
		}


		public char Delimiter
		{
			get{return this._delimiter;}
			set{this._delimiter = value;}
		}


		/// <summary>
		/// Build a attribute given the Name and Value
		/// </summary>
		/// <param name="name">name of the attribute</param>
		public TAttribute(string name, string value, char delimiter)
		{
			this._name = name;
			this._value = value;
			this._delimiter = delimiter;
		}


		public TAttribute() : this("", "", '\0')
		{}
		

		public TAttribute(string name, string value) : this(name, value, '\0')
		{}


		public virtual Object Clone()
		{
			return new TAttribute(this._name, this._value, this._delimiter);
		}


		public override string ToString()
		{
			// Attribute class, value x and delimiter '"' give: class|x["].
			return Name + "|" + Value + "[" + Delimiter + "]";
		}
	}



	/// <summary>
	/// Summary description for AttributeList.
	/// </summary>
	public class TAttributeList : TAttribute
	{
		/// <summary>
		/// As a TAttribute, the list's own Name holds the tag name and its Value collects the text
		/// that follows the tag.
		/// </summary>
		protected ArrayList _attList;


		/// <summary>
		/// Creates Exact Clone
		/// </summary>
		public override Object Clone()
		{
			// Only the attributes are copied, not the list's own Name, Value or Delimiter.
			TAttributeList copy = new TAttributeList();
			for(int i = 0; i < this._attList.Count; i++)
			{
				copy._attList.Add(this[i].Clone());
			}
			return copy;
		}


		public TAttribute this[int index]
		{
			get
			{
				// An index past the end returns null instead of throwing, and the name indexer and
				// BuildTag loop until that null.
				if (index < this._attList.Count)
				{
					return (TAttribute) this._attList[index];
				}
				else
				{
					return null;
				}
			}
		}


		/// <summary>
		/// Names compare case-insensitively and the first match wins.
		/// </summary>
		public TAttribute this[string index]
		{
			get
			{
				int i = 0;
				while (this[i] != null)
				{
					if (this[i].Name.ToLower().Equals(index.ToLower()))
					{
						return this[i];
					}
					i++;
				}
				return null;
			}
		}


		public int Count
		{
			get{	return this._attList.Count;}
		}


		protected ArrayList AttributeList
		{
			get{	return this._attList;}
		}


		public bool IsEmpty
		{
			get{return (this._attList.Count==0);}
		}


		public void Clear()
		{
			this._attList.Clear();
		}

		public void Add(TAttribute attribute)
		{
			this._attList.Add(attribute);
		}


		public TAttributeList() : base("", "")
		{
			this._attList = new ArrayList();
		}


		/// <summary>
		/// Looks for attribute in the list named Index. If found,
		/// changes its value to Value, else creates new attribute.
		/// </summary>
		/// <param name="name">Name of the attribute.</param>
		/// <param name="value">Value of the attribute.</param>
		public void Set(string name, string value)
		{
			// A null name is ignored and a null value is stored as "", so Set never produces a
			// valueless attribute.
			if (name == null)
			{
				return;
			}
			if (value == null)
			{
				value = "";
			}
			TAttribute attr = this[name];
			if (attr == null)
			{
				attr = new TAttribute(name, value);
				Add(attr);
				return;
			}
			attr.Value = value;
		}


	}
}
