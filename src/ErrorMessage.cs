using System.Threading;
using System.Windows.Forms;

namespace Opossum2_0_Proto_A
{
    internal static class ErrorMessage
    {
        /// <summary>
        /// With ask the message box is modal; otherwise it is shown on its own thread, so that the
        /// caller goes on.
        /// </summary>
        public static void ShowError(string text, bool ask)
        {
            if (ask)
            {
                MessageBox.Show(text, "Opossum Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            new Thread(() => MessageBox.Show(text, "Opossum Error", MessageBoxButtons.OK, MessageBoxIcon.Error)) { IsBackground = true }.Start();
        }
    }
}
