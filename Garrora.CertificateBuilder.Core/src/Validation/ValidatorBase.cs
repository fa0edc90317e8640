/*
 * Collects validation findings in a list; Add records a message and a level without an
 * ErrorControl, so items added this way point at no control.
 */
using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core.Validation
{
    public  class ValidatorBase
    {
        public List<ValidationItem> ValidationItems { get; set; } = new List<ValidationItem>();

        public void Add(string message, ValidationItem.eValidationLevel level)
        {
            ValidationItems.Add(new ValidationItem { Message = message, ValidationLevel = level });
        }

        
    }
}
