// Stand-in for the caltanex.com web server: serves the logo downloads from the blank placeholder
// PNGs in download/ and, like any licence-server stand-in, refuses every licence lookup.
// Usage: Caltanex <port>; point http_proxy at http://127.0.0.1:<port> to reach it as www.caltanex.com.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Caltanex
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");    // Mono answers proxied requests only with *
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                    Answer(listener.GetContext());
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context)
        {
            Console.WriteLine(context.Request.Url);
            string path = context.Request.Url.AbsolutePath;
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "download", Path.GetFileName(path));
            byte[] body = new byte[0];
            if (path == "/index.php")
                body = Encoding.UTF8.GetBytes("refused");
            else if (path.StartsWith("/download/") && File.Exists(file))
                body = File.ReadAllBytes(file);
            else
                context.Response.StatusCode = 404;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
