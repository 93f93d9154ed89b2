/*
 * Allows one running instance through a named mutex, routes unhandled exceptions to an error
 * dialog, and runs the main form until it closes.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace iTalkSync
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException +=
                            new UnhandledExceptionEventHandler(MyExceptionHandler);
            //create the mutex
            bool createdNew;
            // Asks for initial ownership of the named mutex; createdNew is false when it already
            // exists, and the launch then ends before any form is built.
            Mutex doOnceMutex = new Mutex(
                true,
                "iTalkSync",
                out createdNew);

            //if we didn't create it, just quit,
            //because we've already run once
            if (!createdNew)
                return;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form1 frmMain = new Form1();
            Application.Run(frmMain);

            // Keeps the mutex reachable until the main form closes, so it is not collected early.
            GC.KeepAlive(doOnceMutex);
        }

        private static void MyExceptionHandler(object sender,
                                        UnhandledExceptionEventArgs args)
        {
            if (args.ExceptionObject is ThreadAbortException)
                return;

            // Null when the thrown object is not an Exception; it is passed on as is.
            Exception ex = args.ExceptionObject as Exception;

            ExceptionForm frmForm = new ExceptionForm(ex);
            frmForm.ShowDialog(null);
        }


    }
}
