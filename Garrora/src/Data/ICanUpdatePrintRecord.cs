using static Garrora.Printing.PrintEngine;

namespace Garrora.Data
{
    /// <summary>An object whose print history can be written when it is printed, saved or sent.</summary>
    public interface ICanUpdatePrintRecord
    {
        void UpdatePrintRecord(TPrintRecordType recordType);
    }
}
