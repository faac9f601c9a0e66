using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace DraneVo.Util
{
    /// <summary>
    /// Utilities to help with network calls.
    /// </summary>
    class NetUtils
    {
        /// <summary>
        /// Run a URL request in a separate thread.
        /// </summary>
        /// <returns>Content at the URL, as an array of bytes (Response.GetResponseStream).</returns>
        /// <exception cref="WebException">Can throw a WebException if it experiences a 404, 500, or other error.</exception>
        public static async Task<byte[]>GetURLContentsAsync( string url)
        {
            // The whole response body is buffered in memory.
            MemoryStream data = new MemoryStream();

            // Using WebRequest will allow us to throw exceptions.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create( url);

            // This might also throw an exception.  We expect System.Net.WebException if it does.
            using (WebResponse response = await webRequest.GetResponseAsync())
            {
                using( Stream responseStream = response.GetResponseStream())
                {
                    await responseStream.CopyToAsync(data);
                }
            }

            // An empty response body yields an empty array, not null.
            return data.ToArray();
        }
        
    }
}
