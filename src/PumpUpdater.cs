/*
 * Starts the Windows Forms application with visual styles and GDI+ text rendering, and runs
 * PumpUpdateForm as the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace Pump_Updater
{
    static class PumpUpdater
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new PumpUpdateForm());
        }

    }
}
