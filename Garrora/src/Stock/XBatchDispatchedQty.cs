/*
 * Holds a quantity and a dispatched quantity for an XBatchLocationLink, and gives each instance a
 * new GUID. Unlike BatchDispatchedQty, the DispatchedQty setter has no limit check and no change
 * callback.
 */
using Garrora.Data.X;

namespace Garrora.Stock;

using System;

public class XBatchDispatchedQty
{
    private string _GUID;
    private decimal _Qty;
    private decimal _DispatchedQty;
    private XBatchLocationLink _BatchLocationLink;

    public string GUID
    {
        get
        {
            return this._GUID;
        }
    }

    public decimal Qty
    {
        get
        {
            return this._Qty;
        }
        set
        {
            this._Qty = value;
        }
    }

    public decimal DispatchedQty
    {
        get
        {
            return this._DispatchedQty;
        }
        set
        {
            this._DispatchedQty = value;
        }
    }

    public XBatchLocationLink BatchLocationLink
    {
        get
        {
            return this._BatchLocationLink;
        }
    }

    /// <summary>
    /// Returns the link's LocationDescription text rather than a location object. A null link
    /// throws NullReferenceException.
    /// </summary>
    public string ProductLocation
    {
        get
        {
            return this._BatchLocationLink.LocationDescription;
        }
    }

    /// <summary>
    /// The constructor does not compare dispatchedQty with qty, so a dispatched amount larger than
    /// the quantity is stored as given.
    /// </summary>
    public XBatchDispatchedQty(XBatchLocationLink batchLocationLink, decimal dispatchedQty, decimal qty)
    {
        this._BatchLocationLink = batchLocationLink;
        this._Qty = qty;
        this._DispatchedQty = dispatchedQty;
        this._GUID = Guid.NewGuid().ToString();
    }
}
