/*
 * Marks how a remote list column's value is treated; NONE is 0, the default.
 */
using System.Web;
using Garrora.Data;
using System.Data.Common;
using Core;
using Garrora.Interfaces;

namespace Garrora.Remote
{
    public enum RemoteFieldListSpecialDataType
    {
        NONE,
        Base64Image,
        ActionLink
    }
}
