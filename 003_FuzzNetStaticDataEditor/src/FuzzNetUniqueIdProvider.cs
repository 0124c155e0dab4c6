/*
 * Asks a server's static data API for the next auto-increment value over plain HTTP and returns
 * the response body parsed as an integer.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace FuzzNetStaticDataEditor
{
    public class FuzzNetUniqueIdProvider
    {
        /// <summary>
        /// Host and port are joined into the request URL, with no scheme or path.
        /// </summary>
        private static string _targetServer = "localhost:5000";

        public static int GetUniqueId()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + _targetServer + "/web/StaticDataAPI?action=autoIncr");

            using HttpWebResponse webresponse = (HttpWebResponse)request.GetResponse();
            if (webresponse.StatusCode == HttpStatusCode.OK)
            {
                Stream stream = webresponse.GetResponseStream();

                StreamReader reader = new StreamReader(stream, Encoding.UTF8);

                string number = reader.ReadToEnd();
                // The whole body must be only an integer, or parsing throws.
                int val = int.Parse(number);

                webresponse.Close();
                reader.Close();

                return val;
            }

            // Reached when the server answers with a status other than OK.
            throw new Exception("This FuzzNet server may not support autoincr");
        }
    }
}
