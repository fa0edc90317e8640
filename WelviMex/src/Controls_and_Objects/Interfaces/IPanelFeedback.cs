/*
 * Declares two delegates and an interface whose implementers expose events: one passes a message
 * and a submessage, the other passes a bool close value.
 */
namespace WelviMex.Controls_and_Objects.Interfaces
{
    public delegate void OnPanelFeedbackChangedHandler(string message, string submessage);

    public delegate void OnPanelFeedbackClosePanelHandler(bool close);

    public interface IPanelFeedbackUpdate
    {
        event OnPanelFeedbackChangedHandler OnFeedbackChanged;

        event OnPanelFeedbackClosePanelHandler OnRequestClosePanel;
    }
}
