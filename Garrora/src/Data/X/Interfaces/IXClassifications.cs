using System.Collections.Generic;

namespace Garrora.Data.X.Interfaces
{
    /// <summary>
    /// An X object that reads its classification links; XBase fills ClassificationLinks and
    /// builds the container from them after a list is read.
    /// </summary>
    public interface IXClassifications
    {
        List<XClassificationLink> ClassificationLinks { get; set; }

        TClassificationContainer ClassificationContainer { get; set; }

        eClassificationTableName ClassificationTable { get; }
    }
}
