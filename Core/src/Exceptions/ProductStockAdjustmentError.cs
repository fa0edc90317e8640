/*
 * Exception in the RootException hierarchy for product stock adjustment errors. It is built with
 * no argument, with a message, or with a message and an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Core.Exceptions
{
  [Serializable]
  public class ProductStockAdjustmentError : RootException
  {
    public ProductStockAdjustmentError()
    {
    }


    public ProductStockAdjustmentError(string message) : base(message)
    {
    }


    public ProductStockAdjustmentError(string message, Exception inner) : base(message, inner)
    {
    }


    protected ProductStockAdjustmentError(SerializationInfo info, StreamingContext context)
    {
    }
  }
}
