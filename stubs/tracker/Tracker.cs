// Stand-in for the web tracker that NavPC uploads positions to: answers each GET on
// http://127.0.0.1:PORT/ with 200 and prints the upload's position and comment on one line.
using System;
using System.Collections.Specialized;
using System.Net;

namespace Tracker
{
	public class Tracker
	{
		public static int Main(string[] args)
		{
			if(1 != args.Length)
			{
				Console.WriteLine("usage: tracker.exe PORT");
				return 2;
			}

			HttpListener oListener = new HttpListener();
			oListener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
			oListener.Start();
			Console.WriteLine("tracker listening on http://127.0.0.1:" + args[0] + "/");

			while(true)
			{
				HttpListenerContext oContext = oListener.GetContext();
				NameValueCollection oQuery = oContext.Request.QueryString;
				Console.WriteLine("upload: LAT={0} LONG={1} ALT={2} BEARING={3} SPEED={4} COMMENT={5}",
					oQuery["LAT"], oQuery["LONG"], oQuery["ALT"], oQuery["BEARING"], oQuery["SPEED"], oQuery["COMMENT"]);
				oContext.Response.StatusCode = 200;
				oContext.Response.Close();
			}
		}
	}
}
