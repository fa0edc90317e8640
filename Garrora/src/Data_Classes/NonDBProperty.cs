/*
 * Marks properties that MDBGetter leaves out when filling objects from rows.
 */
using System;

namespace Garrora.Data_Classes
{
	public class NonDBProperty : Attribute
	{
		public NonDBProperty()
		{
		}
	}
}
