/*
 * A spellcheck schema for invoices. It requires the invoice-edit privilege and follows the Items
 * property into each element's text fields.
 */
using Garrora.Data;
using System;

namespace Garrora.SpellChecker.Schemas
{
  class InvoiceSchema : SpellcheckSchema
  {
    public override TConst.ePriv RequiredPriv => TConst.ePriv.CanEditInvoices;

    public override Type SchemaType => typeof(TInvoice);

    public InvoiceSchema()
    {
    }

    protected override void setup()
    {
      AddItemPointer("Items");
    }
  }
}
