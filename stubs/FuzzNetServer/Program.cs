// Stand-in for the FuzzNet game server, which is not rebuilt: it serves only the static data API
// that FuzzNetUniqueIdProvider calls, on http://localhost:5000/. GET /web/StaticDataAPI?action=autoIncr
// answers the next id as a bare decimal body; the last id is kept in a file, so a restart does not
// hand out an id again. Any other action is an HTTP error.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace FuzzNetServer
{
	public static class Program
	{
		public const string kPrefix = "http://localhost:5000/";

		/// <summary>
		/// Usage: FuzzNetServer [id file], the file being fuzznet-ids.txt in the working folder
		/// when none is given.
		/// </summary>
		public static void Main(string[] args)
		{
			string lIdFile = args.Length > 0 ? args[0] : "fuzznet-ids.txt";
			Start(lIdFile);
			Console.WriteLine("FuzzNet server stand-in listening on " + kPrefix + ", ids kept in " + Path.GetFullPath(lIdFile));
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Listens in the background until the returned listener is stopped.
		/// </summary>
		public static HttpListener Start(string lIdFile)
		{
			HttpListener lListener = new HttpListener();
			lListener.Prefixes.Add(kPrefix);
			lListener.Start();
			Thread lThread = new Thread(() => Serve(lListener, lIdFile));
			lThread.IsBackground = true;
			lThread.Start();
			return lListener;
		}

		private static void Serve(HttpListener lListener, string lIdFile)
		{
			while (lListener.IsListening)
			{
				// Stopping the listener, or a client leaving, ends the answer under way; the loop
				// goes on while the listener does.
				try
				{
					Answer(lListener.GetContext(), lIdFile);
				}
				catch (Exception)
				{
				}
			}
		}

		private static void Answer(HttpListenerContext lContext, string lIdFile)
		{
			string lBody;
			if (lContext.Request.Url.AbsolutePath != "/web/StaticDataAPI")
			{
				lContext.Response.StatusCode = 404;
				lBody = "Not found";
			}
			else if (lContext.Request.QueryString["action"] != "autoIncr")
			{
				lContext.Response.StatusCode = 400;
				lBody = "Unknown action";
			}
			else
			{
				lBody = NextId(lIdFile).ToString();
			}
			byte[] lBytes = Encoding.UTF8.GetBytes(lBody);
			lContext.Response.OutputStream.Write(lBytes, 0, lBytes.Length);
			lContext.Response.Close();
		}

		private static readonly object s_Lock = new object();

		private static int NextId(string lIdFile)
		{
			lock (s_Lock)
			{
				int lId = File.Exists(lIdFile) ? int.Parse(File.ReadAllText(lIdFile).Trim()) + 1 : 1;
				File.WriteAllText(lIdFile, lId.ToString());
				return lId;
			}
		}
	}
}
