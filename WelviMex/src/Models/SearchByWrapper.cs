/*
 * Holds a text description together with a WPF path geometry; the constructor sets both, and both
 * stay writable.
 */
using System.Windows.Media;

namespace WelviMex.Models
{
    public class SearchByWrapper
    {
        public SearchByWrapper(string description, PathGeometry path)
        {
            Description = description;
            VectorPath = path;
        }

        public string Description { get; set; }
        public PathGeometry VectorPath { get; set; }
    }
}
