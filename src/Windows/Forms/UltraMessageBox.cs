using System.Windows.Forms;

namespace Bralerio.Windows.Forms.InfragisticsExtended
{
    /// <summary>
    /// Stand-in for the extended message box of the UI control suite, which is not part of this
    /// library: it asks the user through a plain Windows Forms message box.
    /// </summary>
    public static class UltraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    }
}
