/*
 * Event data that adds no members to EventArgs.
 */
using System;

namespace Garrora.Data
{
    public class TGetListArgs : EventArgs
    {
        public TGetListArgs()
        {
        }
    }
}
