/*
 * Returns TSignatureInstance lists through a method and a property, and adds a TSignature.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace  Garrora.Interfaces
{
	public interface IHasSignatures
    {   
		List<TSignatureInstance> GetSignatures();

		List<TSignatureInstance> Signatures { get; }

        void AddSignature(TSignature SignatureToAdd);

    }
}
