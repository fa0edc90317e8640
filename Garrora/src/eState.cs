/*
 * Two modes: View, the zero default, or Edit.
 */
using Garrora;
using Garrora.Data;
using Garrora.Components;

namespace Garrora
{
    public enum eState
    {
        View,

        Edit
    }
}
