/*
 * Read-only display summary of a linked TBase object; StartDate may be null, LinkDate may not, and
 * the total is a string.
 */
using System;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IObjectLinkDescription
    {
        TBase ObjectLinkItem { get; }
        String CompanyName { get; }
        String LinkTitle { get; }
        DateTime? StartDate { get; }
        String Reference { get; }
        DateTime LinkDate { get; }
        String ObjectType { get; }
        String ObjectTotal { get; }
    }
}
