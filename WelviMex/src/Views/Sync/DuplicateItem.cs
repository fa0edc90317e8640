/*
 * Wraps one duplicate record of type T with a selection flag for binding, and exposes a tick
 * geometry from application resources while it is selected.
 */
using Garrora.Data;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace WelviMex.Views.Sync
{
    public class DuplicateItem<T> : INotifyPropertyChanged where T : TBase, new()
    {
        private bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public T Item { get; set; }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                // Icon is derived from Selected, so a change to Selected must also announce Icon,
                // or bound views keep showing the old glyph.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Icon"));
                }
            }
        }

        public PathGeometry Icon
        {
            get
            {
                if (Selected)
                {
                    // Looked up in application resources; the as-cast yields null when the
                    // resource is missing or is not a PathGeometry.
                    return Application.Current.TryFindResource("Tick") as PathGeometry;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
