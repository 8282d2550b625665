/*
 * Sets four text segments and their colours on a host control, asks it to update, places it on an
 * auto-sized form and runs the message loop until that form closes.
 */
using System;
using System.Windows.Forms;
using System.Windows.Media;
using WindowsFormsControlLibrary1;

namespace WindowsFormsControlLibrary1.Example
{
    /// <summary>
    /// Shows the control with four text segments, each in its own colour (WPF: runs on Windows only).
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms and WPF both need the UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();

            var host = new TextBlockWithGridWinFormsHost
            {
                String1 = "Protection ",
                TextColorString1 = Colors.Green,
                String2 = "is ",
                TextColorString2 = Colors.Black,
                String3 = "active ",
                TextColorString3 = Colors.Blue,
                String4 = "(4 segments)",
                TextColorString4 = Colors.Red,
            };
            // Called only after all eight segment properties are set.
            host.UpdateText();

            var form = new Form { Text = "TextBlockWithGrid", AutoSize = true };
            form.Controls.Add(host);
            // Blocks until the form closes.
            Application.Run(form);
        }
    }
}
