/*
 * Comparison modes for an object-to-bool parameter; Unknown is the zero default.
 */
using System.Windows;
using System.Windows.Markup;
using Garrora.Data;

namespace WelviMex.Converters
{
    public enum eObjectToBoolParam { Unknown, Equals, NotEqual, MoreThan, LessThan }

}
