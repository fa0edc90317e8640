/*
 * A point on a map: decimal latitude and longitude, an item index and a log date.
 */
using System;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IMappable
    {
        decimal Latitude { get; set; }
        decimal Longitude { get; set; }

        int ItemIndex { get; set; }
        DateTime LogDate { get; set; }
    }
}
