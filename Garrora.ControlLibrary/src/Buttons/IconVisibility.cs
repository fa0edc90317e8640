/*
 * Three display modes for a button: icon only, content only, or both.
 */
using System.Windows;
using System.Windows.Controls;

namespace Garrora.ControlLibrary.Buttons
{
    public enum IconVisibility { IconOnly, ContentOnly, Both }
}
