/*
 * Ways to reach a contact, numbered explicitly, with Unknown as the zero default.
 */
using Garrora;
using Garrora.Data;
using Garrora.Components;
using Garrora.Utilities;

namespace Garrora
{
	public enum eContactMethod
	{
		Unknown = 0,
		Telephone = 1,
		Mobile = 2,
		Fax = 3,
		Email = 4,
		URL = 5,
		Facebook = 6,
		Twitter = 7,
		LinkedIn = 8
	}
}
