/*
 * A spellcheck schema for quotes, requiring the quote-edit privilege. It points at the times,
 * materials, misc and classification properties, and GetItems follows each of these.
 */
using Garrora.Data;
using System;

namespace Garrora.SpellChecker.Schemas
{
  class QuoteSchema : SpellcheckSchema
  {
    public override TConst.ePriv RequiredPriv => TConst.ePriv.CanEditQuote;

    public override Type SchemaType => typeof(TQuote);

    public QuoteSchema()
    {
    }

    protected override void setup()
    {
      AddItemPointer("Times");
      AddItemPointer("Materials");
      AddItemPointer("Misc");
      AddItemPointer("ClassificationContainer");
    }
  }
}
