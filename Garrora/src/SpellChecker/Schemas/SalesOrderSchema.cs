/*
 * A spellcheck schema for sales orders, requiring the sales-order privilege. It follows the Items
 * list and the classification container.
 */
using Garrora.Data;
using System;

namespace Garrora.SpellChecker.Schemas
{
  class SalesOrderSchema : SpellcheckSchema
  {
    public override TConst.ePriv RequiredPriv => TConst.ePriv.CanEditSalesOrder;

    public override Type SchemaType => typeof(TSalesOrder);

    public SalesOrderSchema()
    {
    }

    protected override void setup()
    {
      AddItemPointer("Items");
      AddItemPointer("ClassificationContainer");
    }
  }
}
