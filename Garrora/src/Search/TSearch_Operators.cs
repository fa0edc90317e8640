using System.Data.Common;
using Core;

namespace Garrora.Search
{
    /// <summary>
    /// AND is 0 and is the default.
    /// </summary>
    public enum eSearchLogicOperator
    {
        AND,
        OR
    }

    /// <summary>
    /// EQUALS is 0 and the members then count up to IN, which is 17.
    /// </summary>
    public enum eSearchOperator
    {
        EQUALS,
        NOT_EQUALS,
        SOUNDS_LIKE,
        NOT_SOUNDS_LIKE,
        LIKE,
        NOT_LIKE,
        MORE_THAN,
        LESS_THAN,
        BETWEEN,
        MORE_THAN_EQUAL_TO,
        LESS_THAN_EQUAL_TO,
        IS,
        HAS,
        HAS_OTHER_THAN,
        DOESNT_HAVE,
        MAGIC_ALL,
        STAR,
        IN,
        /// <summary>
        /// Because NOT_IS is set to 19, the value 18 is unused. The members after it follow from
        /// 19: NOT_IN is 20, HAS_CHANGED 21, HAS_INCREASED 22 and HAS_DECREASED 23.
        /// </summary>
        NOT_IS = 19,
        NOT_IN,
        HAS_CHANGED,
        HAS_INCREASED,
        HAS_DECREASED,
        /// <summary>
        /// No operator chosen; below the stored values so it matches none of them.
        /// </summary>
        NONE = -1
    }
}
