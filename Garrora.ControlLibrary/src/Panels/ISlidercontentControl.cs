/*
 * Contract for slider content, which takes a context string and refreshes what it shows.
 */
namespace Garrora.ControlLibrary.Panels
{
    public interface ISlidercontentControl
    {
        void SetContext(string context);
        void RefreshContent();
    }
}
