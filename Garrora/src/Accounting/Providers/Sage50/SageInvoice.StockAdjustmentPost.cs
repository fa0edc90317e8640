/*
 * Posts a goods-out stock movement through the Sage data objects. CreateGoodsOutTransaction builds
 * a StockPost object from the shared WorkSpace, writes the stock code to its header, adds one
 * transaction line, fills that line in, and saves it with Update. The line comes from a
 * version-specific SDO library, so the method checks the WorkSpace's concrete type against each
 * supported release, 160 to 280, to choose the matching StockTran cast. The bool result reports
 * only whether Update succeeded, and exceptions from the SDO calls are not caught here.
 */
using Garrora.Accounting.Interfaces;
using System;

namespace Garrora.Accounting.Providers.Sage50
{
    public partial class SageInvoice : IInvoice, IStringNumbered
    {
        #region StockAdjustmentPost
        /// <summary>
        /// Create GOODS OUT stock transaction
        /// </summary>
        /// <see cref="https://support.sage.com/en-gb/accounting/product/sage-50-accounts-intermediate/v28/help/03/sdk_vba_stockadjustments_createstockpost.html"/>
        private bool CreateGoodsOutTransaction(string stockCode, string reference, string details, double qty)
        {
            // Stays false unless Update reports success, so a failed save returns false to the
            // caller.
            bool status = false;

            // The post object is created from the current WorkSpace, so a workspace must already
            // be set up before this runs. The header and the line are both written to this one
            // object.
            dynamic StockPost = WorkSpace.CreateObject("StockPost");

            SDOHelper.Write(StockPost.Header, "STOCK_CODE", stockCode);

            // Declared dynamic so that one variable can hold whichever release's StockTran the
            // chain below produces.
            dynamic StockPostTrans = null;

            // Adds one line to the post's Items and casts it to the StockTran type of the SDO
            // release that matches the workspace. The first matching type wins. If none matches,
            // StockPostTrans stays null when the writes that follow run.
            if (WorkSpace is SageDataObject160.WorkSpace)
            {
                StockPostTrans = (SageDataObject160.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject170.WorkSpace)
            {
                StockPostTrans = (SageDataObject170.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject180.WorkSpace)
            {
                StockPostTrans = (SageDataObject180.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject190.WorkSpace)
            {
                StockPostTrans = (SageDataObject190.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject200.WorkSpace)
            {
                StockPostTrans = (SageDataObject200.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject210.WorkSpace)
            {
                StockPostTrans = (SageDataObject210.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject220.WorkSpace)
            {
                StockPostTrans = (SageDataObject220.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject230.WorkSpace)
            {
                StockPostTrans = (SageDataObject230.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject240.WorkSpace)
            {
                StockPostTrans = (SageDataObject240.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject250.WorkSpace)
            {
                StockPostTrans = (SageDataObject250.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject260.WorkSpace)
            {
                StockPostTrans = (SageDataObject260.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject270.WorkSpace)
            {
                StockPostTrans = (SageDataObject270.StockTran)SDOHelper.Add(StockPost.Items);
            }
            else if (WorkSpace is SageDataObject280.WorkSpace)
            {
                StockPostTrans = (SageDataObject280.StockTran)SDOHelper.Add(StockPost.Items);
            }

            // The line repeats the header's stock code and is dated with today's local date, with
            // no time part.
            SDOHelper.Write(StockPostTrans, "STOCK_CODE", stockCode);
            SDOHelper.Write(StockPostTrans, "DATE", DateTime.Today);
            
            // Every branch writes the same TYPE value, so this chain only decides whether TYPE is
            // set at all. It is written only when the workspace is one of the listed releases.
            if (WorkSpace is SageDataObject160.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject170.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject180.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject190.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject200.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject210.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject220.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject230.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject240.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject250.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject260.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject270.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }
            else if (WorkSpace is SageDataObject280.WorkSpace)
            {
                SDOHelper.Write(StockPostTrans, "TYPE", (byte)4);
            }

            // qty is passed through unchanged, with no sign check or rounding, so the caller
            // decides the amount moved.
            SDOHelper.Write(StockPostTrans, "QUANTITY", qty);
            SDOHelper.Write(StockPostTrans, "REFERENCE", reference);
            SDOHelper.Write(StockPostTrans, "DETAILS", details);
            // These two fields get fixed values on every call, whatever the arguments.
            SDOHelper.Write(StockPostTrans, "ISP_REFERENCE", 123);
            SDOHelper.Write(StockPostTrans, "ARTEFACT_TYPE", 1);

            // Update saves the header and its single line in one call, and its bool result becomes
            // the method's return value.
            if (StockPost.Update())
            {
                status = true;
            }

            return status;
        }
        #endregion StockAdjustmentPost
    }
}
