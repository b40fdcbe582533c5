// Stand-in for the report server behind ReportMenuController.postUrl: accepts the report form POSTed to
// http://localhost:PORT/, prints the fields it got and answers 200 "Received".
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;

public static class ReportReceiver
{
    /// <summary>Listens on localhost:port; each form received is printed and handed to onReport.</summary>
    public static HttpListener Start(int port, Action<NameValueCollection> onReport = null)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    var fields = HttpUtility.ParseQueryString(reader.ReadToEnd());
                    Console.WriteLine($"Report received ({fields.Count} fields):");
                    foreach (string key in fields)
                    {
                        var value = fields[key];
                        Console.WriteLine($"  {key}: {(value.Length > 80 ? value.Substring(0, 80) + $"... ({value.Length} chars)" : value)}");
                    }
                    onReport?.Invoke(fields);
                }
                var answer = System.Text.Encoding.UTF8.GetBytes("Received");
                context.Response.StatusCode = 200;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 3001;
        Start(port);
        Console.WriteLine($"Report receiver listening on http://localhost:{port}/ (Ctrl+C to stop)");
        Thread.Sleep(Timeout.Infinite);
    }
}
