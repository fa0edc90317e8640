using System.Collections.Generic;

namespace Garrora.Data.X.Interfaces
{
    /// <summary>
    /// An X object whose action list answers are shown as properties.
    /// </summary>
    public interface IXActionListAnswerProvider
    {
        List<XActionListItemLink> ActionListItemLinks { get; }

        eActionListGroups ActionListGroup { get; }
    }
}
