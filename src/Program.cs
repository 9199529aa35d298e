/*
 * Starts the Windows service only when no other process owns the named "TelvaRio" mutex; a second
 * launch shows a warning box instead of running.
 */
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace TelvaRio
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            Mutex m = new Mutex(true, "TelvaRio");
            // WaitOne(0) returns at once: true when this process got ownership at creation, false
            // when another instance already holds the mutex.
            if (m.WaitOne(0, false))
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]{ new Service1()};
                ServiceBase.Run(ServicesToRun);
                
            }
            else
            {
                
                MessageBox.Show("The TelvaRio is Already Running on this System\nFirst Close the Running Service and then Open the Service", "TelvaRio Already Running", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
