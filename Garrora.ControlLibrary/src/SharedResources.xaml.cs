/*
 * A resource dictionary with one static instance, whose Find returns the first value stored under
 * a key among that instance's merged dictionaries.
 */
using System.Windows;

namespace Garrora.ControlLibrary
{
	/// <summary>
	/// Interaction logic for SharedResources.xaml
	/// </summary>
	public partial class SharedResources : ResourceDictionary
	{
		private static readonly SharedResources _instance = new SharedResources();

		public static SharedResources Instance
		{
			get
			{
				return _instance;
			}
		}

		public SharedResources()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Searches Instance rather than this object. It checks only directly merged dictionaries
		/// and returns null when none holds the key.
		/// </summary>
		public object Find(string name)
		{
			foreach (ResourceDictionary dictionary in Instance.MergedDictionaries)
			{
				if (dictionary.Contains(name))
				{
					return dictionary[name];
				}
			}

			return null;
		}
	}
}
