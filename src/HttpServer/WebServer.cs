/*
 * Answers HTTP requests on one listener prefix by passing each request to a single delegate and
 * sending back the string it returns, encoded as UTF-8. The constructor starts listening at once.
 * Run moves the accept loop onto a thread-pool thread, which hands every accepted request to its
 * own pool work item. Stop closes the listener, and the blocked GetContext call then throws, which
 * ends the loop.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace DraneVo.HttpServer
{
    /// <summary>
    /// Serves Studio's requests on localhost: each request is answered with the string its handler returns.
    /// </summary>
    class WebServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string> responderMethod;

        internal WebServer(Func<HttpListenerRequest, string> method, string prefix)
        {
            listener.Prefixes.Add(prefix);
            responderMethod = method;
            listener.Start();
        }

        /// <summary>
        /// Answers requests in the background until Stop is called.
        /// </summary>
        internal void Run()
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        // Accepting and answering are split, so a slow handler does not hold up
                        // the next GetContext call.
                        ThreadPool.QueueUserWorkItem(Respond, listener.GetContext());
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Web server stopped listening: {0}: {1}", e.GetType().Name, e.Message);
                }
            });
        }

        private void Respond(object state)
        {
            HttpListenerContext ctx = (HttpListenerContext)state;
            try
            {
                // If the handler throws or returns null, nothing is written, and the finally block
                // closes an empty response.
                byte[] buf = Encoding.UTF8.GetBytes(responderMethod(ctx.Request));
                ctx.Response.ContentEncoding = Encoding.UTF8;
                ctx.Response.ContentLength64 = buf.Length;
                ctx.Response.OutputStream.Write(buf, 0, buf.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception while handling {0}: {1}: {2}", ctx.Request.Url.AbsolutePath, e.GetType().Name, e.Message);
            }
            finally
            {
                ctx.Response.OutputStream.Close();
            }
        }

        internal void Stop()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
