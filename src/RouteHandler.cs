using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Windows.Threading;

using DraneVo.License;

namespace DraneVo
{
    // State for the data being sent back to Studio regarding the current machine state
    class ValueWrapper<T>
    {
        /// <summary>
        /// Serialises as {"value": ...}, which is the shape Studio reads.
        /// </summary>
        public T value;

        public ValueWrapper(T value)
        {
            this.value = value;
        }
    }

    class RouteHandler
    {
        private static readonly string JSON_CONTENT_TYPE = "application/json";
        private bool isStudioAboutLoaded = false;

        [DllImport("User32.dll")]
        private static extern int SetForegroundWindow(int hWnd);

        private Dispatcher uiDispatcher;
        TextInfo textInfo = new CultureInfo("en-US",false).TextInfo;
        private AboutStudio studioAboutBox;
        private Type thisType = typeof(RouteHandler);

        internal RouteHandler()
        {
            // The constructor must run on the UI thread, because About boxes are shown through
            // this dispatcher.
            uiDispatcher = Dispatcher.CurrentDispatcher;
        }

        internal string HandleRequest( HttpListenerRequest req)
        {
            // The leading slash is dropped and the path is lowercased, so routes match
            // case-insensitively. A trailing slash or sub-path does not match any case.
            string path = req.Url.AbsolutePath.Substring( 1).ToLower();
            switch( path)
            {
            case "quit":
                return handleQuit( req);
            case "machinename":
                return handleMachinename( req);
            case "getlicense":
                return handleGetlicense( req);
            case "showlicense":
                return handleShowlicense( req);
            case "aboutstudio":
                return handleAboutstudio( req);
            default:
                Console.WriteLine( "Unhandled request path: {0}", path);
                // Unknown paths still get an empty response body rather than an error.
                return "";
            }
        }

        private string handleQuit(HttpListenerRequest req)
        {
            // This ends the message loop in Main, which raises ApplicationExit and stops the web
            // server.
            Application.Exit();
            return "";
        }

        private string handleMachinename(HttpListenerRequest req)
        {
            Console.WriteLine("Machine name being returned: {0}", Environment.MachineName);
            JavaScriptSerializer jss = new JavaScriptSerializer();
            return jss.Serialize(new ValueWrapper<string>(Environment.MachineName));
       }

        private string handleGetlicense(HttpListenerRequest req)
        {
            // Studio will call this during login, when a user is unregistered.  We can guess the user information
            // if we have registration info already on this machine.
            return LicenseManager.Instance.DataStringForStudio;
        }

        private string handleShowlicense(HttpListenerRequest req)
        {
            //called when studio "Show UI" button on trial screen is clicked
            LicenseManager.Instance.ShowUI();
            return "";
        }

        #region About Studio

        private string handleAboutstudio(HttpListenerRequest request)
        {
            // The flag is cleared only by FormClosed, so at most one About box is open at a time.
            if( isStudioAboutLoaded)
            {
                // Don't load more than one About box.  Studio hides its own, so this should never come into play, but apparently does!
                // Noticing this after refactoring helper into a separate project.
                return "";
            }
            if( !request.HasEntityBody)
            {
                Console.WriteLine( "No data was sent with the /aboutstudio request.");
                return "";
            }
            // This is an exact comparison, so a content type with parameters such as
            // "application/json; charset=utf-8" is rejected.
            if( !JSON_CONTENT_TYPE.Equals( request.ContentType))
            {
                Console.WriteLine( "Unknown data sent with the /aboutstudio request.");
                return "";
            }

            // The flag is set before the dialog is queued, so a second request arriving meanwhile
            // returns early.
            isStudioAboutLoaded = true;

            System.IO.Stream body = request.InputStream;
            System.Text.Encoding encoding = request.ContentEncoding;
            System.IO.StreamReader reader = new System.IO.StreamReader(body, encoding);
            string data = reader.ReadToEnd();
            body.Close();
            reader.Close();

            JavaScriptSerializer ser = new JavaScriptSerializer();
            var aboutValues = ser.Deserialize<System.Collections.Generic.Dictionary<string, object>>(data);

            // Both "version" and "sha" must be present and must be strings. A missing key or
            // another type throws here.
            string versionString = (string)aboutValues["version"];
            string gitsha        = (string)aboutValues["sha"];

            // Make this form instance the STA of Studio.  Without that, the UI freezes.

            studioAboutBox = new AboutStudio(versionString, gitsha);
            studioAboutBox.Shown += studioAboutBox_Shown;
            studioAboutBox.FormClosed += studioAboutBox_FormClosed;
            // BeginInvoke queues the modal ShowDialog on the UI thread and returns at once, so the
            // HTTP response is not held until the box closes.
            uiDispatcher.BeginInvoke(new Action( ()=>studioAboutBox.ShowDialog()));

            return "";
        }

        void studioAboutBox_FormClosed(object sender, FormClosedEventArgs e)
        {
            Console.WriteLine( "Studio About box closed");
            isStudioAboutLoaded = false;
        }

        void studioAboutBox_Shown(object sender, EventArgs e)
        {
            // Bring the window to the front.
            Console.WriteLine( "Bringing Studio About box forward");
            AboutStudio asb = (AboutStudio)sender;
            // SetForegroundWindow returns 0 when Windows refuses to bring the window forward; the
            // result is logged.
            int hWnd = asb.Handle.ToInt32();
            Console.WriteLine( "Studio About box window handle: {0}", hWnd);
            int result = SetForegroundWindow( hWnd);
            Console.WriteLine("Studio About box SetForegroundWindow result (0=failed): {0}", result);
        }

        #endregion //About Studio

    }
}
