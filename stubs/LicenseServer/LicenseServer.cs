// Stand-in for the vendor's licence server, for trying the program and for tests. It listens on
// loopback (http://127.0.0.1:PORT/) and answers the trial (GetTrial.aspx), activation (Activate.aspx)
// and deactivation/expiry report (RequestLicenseInfo.aspx) requests the program sends, ALWAYS with a
// refusal: HTTP 403 whose reason phrase the client reads ("Licence not identified"). It holds no key,
// issues no licence and never gives a "valid" answer.
using System;
using System.Net;
using System.Threading;

public sealed class LicenseServer
{
    public const int DefaultPort = 8731;
    public const string RefusalReason = "Licence not identified";

    private readonly HttpListener listener = new HttpListener();
    private Thread worker;

    public LicenseServer(int port)
    {
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public void Start()
    {
        listener.Start();
        worker = new Thread(Serve);
        worker.IsBackground = true;
        worker.Start();
    }

    public void Stop()
    {
        listener.Close();
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            Answer(context);
        }
    }

    private static void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath.ToLowerInvariant();
        if (path.EndsWith("/gettrial.aspx") || path.EndsWith("/activate.aspx") || path.EndsWith("/requestlicenseinfo.aspx"))
        {
            context.Response.StatusCode = 403;
            context.Response.StatusDescription = RefusalReason;
        }
        else
        {
            context.Response.StatusCode = 404;
        }
        Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Response.StatusCode);
        context.Response.ContentLength64 = 0;
        context.Response.Close();
    }

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
        LicenseServer server = new LicenseServer(port);
        server.Start();
        Console.WriteLine("Licence server stand-in (refuses every request) on http://127.0.0.1:{0}/ - Ctrl+C stops it", port);
        Thread.Sleep(Timeout.Infinite);
    }
}
