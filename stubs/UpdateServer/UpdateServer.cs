// Stand-in for the update server and the logging service's intake: serves a folder's files and takes analytics events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace UpdateServerStandIn
{
    public class UpdateServer : IDisposable
    {
        public const string IntakePath = "/intake";

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly List<string> events = new List<string>();

        public UpdateServer(int port, string folder)
        {
            this.folder = Path.GetFullPath(folder);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// The bodies of the analytics events taken so far, oldest first.
        /// </summary>
        public List<string> Events
        {
            get
            {
                lock (events)
                {
                    return new List<string>(events);
                }
            }
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            using (HttpListenerResponse response = context.Response)
            {
                string path = Path.Combine(folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
                if (request.HttpMethod == "POST" && request.Url.AbsolutePath == IntakePath)
                {
                    string body = new StreamReader(request.InputStream).ReadToEnd();
                    Console.WriteLine("[intake] " + body);
                    lock (events)
                    {
                        events.Add(body);
                    }
                    response.StatusCode = 202;
                }
                else if (request.HttpMethod == "GET" && File.Exists(path))
                {
                    byte[] data = File.ReadAllBytes(path);
                    response.ContentLength64 = data.Length;
                    response.OutputStream.Write(data, 0, data.Length);
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            string folder = args.Length > 1 ? args[1] : "stubs/UpdateServer/sample";
            using (new UpdateServer(port, folder))
            {
                Console.WriteLine($"Serving {Path.GetFullPath(folder)} at http://127.0.0.1:{port}/, analytics intake at {IntakePath}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
