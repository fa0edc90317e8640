/*
 * Shows a read-only grid of a TransactionTestContainer's Errors, bound by calling Init after
 * construction.
 */
using System.Windows.Forms;

namespace Garrora.FGas
{
    public partial class TfrmFGasTransactionErrors : Form
    {
        public TfrmFGasTransactionErrors()
        {
            this.InitializeComponent();
        }

        public void Init(TransactionTestContainer testContainer)
        {
            this.gridControl1.DataSource = testContainer.Errors;
        }
    }
}
