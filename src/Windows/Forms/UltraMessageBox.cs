using System.Windows.Forms;

namespace Bralerio.Windows.Forms.InfragisticsExtended
{
    /// <summary>
    /// Asks the user through a Windows Forms message box.
    /// </summary>
    public static class UltraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    }
}
