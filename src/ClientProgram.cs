/*
 * Starts the Windows Forms client and runs its message loop until the ClientGUI1 window closes.
 */
using System;
using System.Windows.Forms;

namespace Tribes
{
    static class ClientProgram
    {
        [STAThread]
        static void Main ()
        {
            // These settings must be applied before any form is created.
            Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
            ClientGUI1 form = new ClientGUI1 ();
            Application.Run(form);
        }
    }
}
