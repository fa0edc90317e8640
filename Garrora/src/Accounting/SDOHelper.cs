/*
 * Reads and writes named fields and adds records on late-bound objects through reflection, by
 * fetching the object's Fields property and indexing it by field name.
 */
using System.Reflection;

namespace Garrora.Accounting
{
	public static class SDOHelper
	{
		public static void Write(dynamic oObject, string fname, object value)
		{
			// The name is boxed into an object because Item takes it by reference.
			object FieldName = fname;
			dynamic Fields = oObject.GetType().InvokeMember("Fields", BindingFlags.GetProperty, null, oObject, null);
			Fields.Item(ref FieldName).Value = value;
		}

		public static dynamic Read(dynamic oObject, string fname)
		{
			object FieldName = fname;
			dynamic Fields = oObject.GetType().InvokeMember("Fields", BindingFlags.GetProperty, null, oObject, null);
			return Fields.Item(ref FieldName).Value;
		}

		public static dynamic Add(object oObject)
		{
			return oObject.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, oObject, null);
		}
	}
}
