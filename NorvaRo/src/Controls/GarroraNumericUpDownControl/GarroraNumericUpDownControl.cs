/*
 * Declares a left or right choice for button placement and a delegate type for numeric up-down
 * change events.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NorvaRo.Controls.GarroraNumericUpDownControl
{
    public enum ButtonsAlignment { Left, Right }


    public delegate void NumericUpDownChangedRoutedEventHandler(Object sender, NumericUpDownChangedRoutedEventArgs args);
}
