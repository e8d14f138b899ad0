using System.Windows.Forms;

namespace Draw
{
    /// <summary>
    /// The borderless window that the renderer draws into. The game form owns it and keeps it
    /// placed over its own client area (ClientGUI1_Shown, ClientGUI1_Move).
    /// </summary>
    public class Display : Form
    {
        public Display()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = System.Drawing.Color.Black;
        }
    }
}
