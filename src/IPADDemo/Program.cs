/*
 * Runs a new IPADSim1 form on an STA message loop.
 */
using System;
using System.Windows.Forms;

namespace UsbApp
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new IPADSim1());
        }
    }
}
