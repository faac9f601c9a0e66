/*
 * Starts a helper process that reads its own port and the Studio port from the command line and
 * gives the Studio port and the main thread's dispatcher to LicenseManager. It then serves local
 * HTTP requests through RouteHandler and keeps a tray icon alive in the WinForms message loop
 * until the application exits, when the server is stopped.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;

using System.Windows.Threading;
using System.Windows.Forms;

using DraneVo.License;
using DraneVo.Util;
using DraneVo.HttpServer;

namespace DraneVo
{
    internal static class Program
    {
        private static string myPort            = null;
        private static string editorPort        = null;
        private static WebServer webServer      = null;
        private static RouteHandler routeHandler= null;

        [DllImport("User32.dll")]
        private static extern bool SetProcessDPIAware();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {  
            System.Console.WriteLine("DraneVo Starting Up");
            #region Command-line args

            // expecting --port x
            if (args.Length < 4)
            {
                // Four arguments cover the two flags and their values; only the count is checked,
                // not which flags appear.
                System.Console.Error.WriteLine("Expecting 4 arguments, received " + args.Length + ". Exiting...");
                Application.Exit();
                return;
            }
            // A recognised flag takes the following argument as its value by pre-incrementing c,
            // unknown arguments are ignored, and a repeated flag keeps its last value.
            for (int c = 0; c < args.Length; ++c)
            {
                if (args[c].Equals( "--port"))
                {
                    myPort = args[++c];
                }
                else if (args[c].Equals( "--serverPort"))
                {
                    editorPort = args[++c];
                }
            }
            System.Console.WriteLine("Helper using port " + myPort + " and contacting Studio on port "+editorPort);
            // If --serverPort never appeared, editorPort is still null and Convert.ToInt32 yields
            // 0.
            LicenseManager.Instance.EditorPort = Convert.ToInt32( editorPort);
            // Captured on the STA main thread so that later UI work can be marshalled back onto
            // it.
            LicenseManager.Instance.UiDispatcher = Dispatcher.CurrentDispatcher;

            #endregion //Command-line args

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (Environment.OSVersion.Version.Major >= 6) 
            {
                // SetProcessDPIAware exists only from Windows Vista (major version 6) onward.
                SetProcessDPIAware();
            }

            routeHandler = new RouteHandler();
            webServer = new WebServer( routeHandler.HandleRequest, "http://localhost:"+myPort+"/");
            webServer.Run();
            System.Console.WriteLine("***Ready***");

            // Registered before the message loop starts so that any Application.Exit, including
            // the quit route, stops the web server.
            Application.ApplicationExit += new EventHandler(OnApplicationExit);
            using (ProcessIcon pi = new ProcessIcon())
            {
                pi.Display();

                // Make sure the application runs!
                Application.Run();
            }
        }
  
        private static void OnApplicationExit(Object sender, EventArgs e)
        {
            System.Console.WriteLine("Helper application exiting");
            if (webServer != null)
            {
                webServer.Stop();
            }
        }
    }
}
