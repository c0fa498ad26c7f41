// Stand-in for the web sites the importers visit (lib.verycd.com, www.verycd.com,
// blog.example): a small HTTP server on 127.0.0.1 that answers proxy requests
// ("GET http://host/path") from page files under pages/<host>/<path>; a path that
// ends in / serves its index.html. Run: mono out/web/web.exe [port] [pages folder]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class WebServer
{
    TcpListener listener;
    string pagesPath;

    public WebServer(string pagesPath, int port)
    {
        this.pagesPath = pagesPath;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public int Port
    {
        get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
    }

    public void Stop()
    {
        listener.Stop();
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(delegate() { Answer(client); }) { IsBackground = true }.Start();
            }
        }
        catch (SocketException)
        {
        }
    }

    void Answer(TcpClient client)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = (reader.ReadLine() ?? "").Split(' ');
            string host = null;
            string line;
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                    host = line.Substring(5).Trim();
            }
            string file = null;
            if (request.Length > 1)
            {
                Uri uri = request[1].StartsWith("/") ? new Uri("http://" + host + request[1]) : new Uri(request[1]);
                file = Path.Combine(pagesPath, uri.Host + uri.AbsolutePath);
                if (file.EndsWith("/")) file += "index.html";
            }
            // The reply depends only on host and path: the query string is dropped by AbsolutePath
            // and the content type is always text/html, whatever the file, while a real site can
            // answer each of these differently.
            byte[] body = file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
            string status = body != null ? "200 OK" : "404 Not Found";
            body = body ?? Encoding.ASCII.GetBytes("not found");
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: "
                + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }
    }

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 8089;
        string pages = args.Length > 1 ? args[1] : "stubs/web/pages";
        WebServer server = new WebServer(Path.GetFullPath(pages), port);
        Console.WriteLine("web stand-in on 127.0.0.1:" + server.Port + " serving " + pages);
        Thread.Sleep(Timeout.Infinite);
    }
}
