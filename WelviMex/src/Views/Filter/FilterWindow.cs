using Garrora.Search;
using WelviMex.Controls_and_Objects.Models;
using System.Windows;

namespace WelviMex.Views.Filter
{
    /// <summary>
    /// The dialog around a FilterControlBase: Apply closes it with true, Cancel with false, and
    /// SearchCriteria then gives the criteria of the filters as edited.
    /// </summary>
    public class FilterWindow : Window
    {
        private readonly FilterControlBase _filterControl;

        public FilterWindow(FilterModel model)
        {
            Title = "Filter";
            Width = 400;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current?.MainWindow;

            _filterControl = new FilterControlBase(model);
            Content = _filterControl;
        }

        public TSearchCriteriaGroup SearchCriteria
        {
            get { return _filterControl.Model.SearchCriteria; }
        }
    }
}
