// Stand-in of the game's cloud server: starts CloudServer (HTTP on PORT, the socket model's
// endpoint on PORT+1) and runs until stopped.
// dotnet run --project stubs/CloudServer -- PORT APP_ID APP_SECRET
using System;
using System.Threading;

namespace CloudStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: CloudServer PORT APP_ID APP_SECRET");
				return 2;
			}
			int port = int.Parse(args[0]);
			CloudServer server = CloudServer.Start(port, args[1], args[2]);
			Console.WriteLine("Cloud server stand-in: HTTP on 127.0.0.1:" + port + " (use it as https_proxy), socket on 127.0.0.1:" + (port + 1));
			Console.WriteLine("Its root certificate: " + server.RootCertificateFile + " (trust it with SSL_CERT_FILE)");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
