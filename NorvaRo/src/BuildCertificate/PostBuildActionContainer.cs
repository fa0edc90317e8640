/*
 * Pairs a property name with a parameterless Action to run for it.
 */
using System;

namespace NorvaRo.BuildCertificate
{
	internal class PostBuildActionContainer
	{
		public string PropertyName { get; set; }
		public Action Action { get; set; }
	}

	
}
