/*
 * Four certificate status values; New is the zero default.
 */
namespace WelviMex.Controls_and_Objects
{
    public enum eCertStatus { New, Existing, Queued, NewWithNumber }
}
