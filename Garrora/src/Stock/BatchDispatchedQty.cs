/*
 * Records how much of a batch-location link's quantity has been dispatched, and gives each
 * instance a new GUID. With EnforceLimits on, the DispatchedQty setter caps the value at Qty. It
 * calls OnDispatchedQtyChanged with the previous value only when the stored value actually
 * changes.
 */
namespace Garrora.Stock;

using System;
using Garrora.Data;

public class BatchDispatchedQty
{
	public delegate void BatchDispatchedQtyChangedDelegate(BatchDispatchedQty sender, decimal oldValue);
	public bool EnforceLimits;
	public BatchDispatchedQtyChangedDelegate OnDispatchedQtyChanged;
	private string _GUID;
	private decimal _Qty;
	private decimal _DispatchedQty;
	private TBatchLocationLink _BatchLocationLink;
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
			if (this.EnforceLimits)
			{
				decimal oldValue = this._DispatchedQty;
				decimal qty;
				// Only an upper cap applies. For example, with Qty 10, setting 12 stores 10; if 10
				// was already stored, no callback runs. Negative values pass through unchanged.
				if (value > this._Qty)
				{
					qty = this.Qty;
				}
				else
				{
					qty = value;
				}
				bool changed = this._DispatchedQty != qty;
				this._DispatchedQty = qty;
				if (changed && this.OnDispatchedQtyChanged != null)
				{
					this.OnDispatchedQtyChanged.Invoke(this, oldValue);
					return;
				}
			}
			else
			{
				// Without limits, the value is stored as given and no callback fires.
				this._DispatchedQty = value;
			}
		}
	}
	public TBatchLocationLink BatchLocationLink
	{
		get
		{
			return this._BatchLocationLink;
		}
	}
	/// <summary>
	/// Reads the location through the link, so a null link throws NullReferenceException here.
	/// </summary>
	public TProductLocation ProductLocation
	{
		get
		{
			return this._BatchLocationLink.Location;
		}
	}
	public BatchDispatchedQty(TBatchLocationLink batchLocationLink, decimal dispatchedQty, decimal qty)
	{
		this._BatchLocationLink = batchLocationLink;
		this._Qty = qty;
		this._DispatchedQty = dispatchedQty;
		this._GUID = Guid.NewGuid().ToString();
	}
}
