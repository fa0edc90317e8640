/*
 * Holds five data templates, one each for text, date, check box, number and drop-down cell views,
 * as settable properties on a DataTemplateSelector subclass; no template-choosing logic is defined
 * here.
 */
using Garrora.Data;
using WelviMex.DesktopObjects;
using Core;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Address_Book
{
    public class CellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextViewTemplate { get; set; }
        public DataTemplate DateViewTemplate { get; set; }
        public DataTemplate CheckBoxViewTemplate { get; set; }
        public DataTemplate NumberViewTemplate { get; set; }
        public DataTemplate DropDownViewTemplate { get; set; }
    }
}
