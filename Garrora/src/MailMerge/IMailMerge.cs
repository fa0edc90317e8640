/*
 * Declares a mail merge contract with three parameterless operations: connect, merge and
 * disconnect.
 */
namespace Garrora.MailMerge
{
    public interface IMailMerge
    {
        void Connect();
        void Disconnect();
        void Merge();
    }
}
