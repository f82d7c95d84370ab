// Stand-ins for the game's servers, run on this machine (127.0.0.1) and reached through the
// WW_HOSTS host mapping (WWW.HostMap): a plain HTTP server that answers each request with a
// handler, the gift-code server, the promo server behind Keylock (it always refuses) and a file
// server for the "more games" pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

public class LocalServer : IDisposable
{
    HttpListener m_listener = new HttpListener();
    Func<HttpListenerRequest, string, (int, byte[])> m_handler;

    /// "127.0.0.1:port", for WWW.HostMap.
    public string Address { get; private set; }

    /// Answers each request with the handler's status and body; the string is the request's body.
    public LocalServer(Func<HttpListenerRequest, string, (int, byte[])> handler)
    {
        m_handler = handler;
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Address = "127.0.0.1:" + port;
        m_listener.Prefixes.Add("http://" + Address + "/");
        m_listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        while (m_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = m_listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            (int status, byte[] reply) = m_handler(context.Request, body);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        m_listener.Close();
    }

    /// The value of a field of a form-encoded body.
    public static string Field(string body, string name)
    {
        return HttpUtility.ParseQueryString(body)[name];
    }
}

/// The gift-code server: it decrypts the payload "code:table:device" with the shared secret and IV
/// the game builds (AES, Base64), looks the code up in the table it was given, and answers
/// "code:table:item:amount", encrypted the same way; an unknown code gets an empty answer.
public class GiftServer : LocalServer
{
    public GiftServer(string secret, string iv, Dictionary<string, KeyValuePair<string, int>> codes)
        : base((request, body) => Answer(secret, iv, codes, body))
    {
    }

    static (int, byte[]) Answer(string secret, string iv, Dictionary<string, KeyValuePair<string, int>> codes, string body)
    {
        string payload = Field(body, "payload");
        if (payload == null)
            return (400, new byte[0]);
        string[] query = Encoding.UTF8.GetString(Crypt(Convert.FromBase64String(payload), secret, iv, false)).Split(':');
        KeyValuePair<string, int> gift;
        if (query.Length < 2 || !codes.TryGetValue(query[0].ToUpperInvariant(), out gift))
            return (200, new byte[0]);
        string reply = query[0] + ":" + query[1] + ":" + gift.Key + ":" + gift.Value;
        return (200, Encoding.UTF8.GetBytes(Convert.ToBase64String(Crypt(Encoding.UTF8.GetBytes(reply), secret, iv, true))));
    }

    static byte[] Crypt(byte[] data, string secret, string iv, bool encrypt)
    {
        using (Aes aes = Aes.Create())
        {
            byte[] key = Encoding.UTF8.GetBytes(secret);
            byte[] vector = Encoding.UTF8.GetBytes(iv);
            ICryptoTransform t = encrypt ? aes.CreateEncryptor(key, vector) : aes.CreateDecryptor(key, vector);
            return t.TransformFinalBlock(data, 0, data.Length);
        }
    }
}

/// The promo server behind Keylock: it never hands out a pass code.
public class PromoServer : LocalServer
{
    public PromoServer() : base((request, body) => (403, Encoding.UTF8.GetBytes("refused")))
    {
    }
}

/// Serves fixed files by path, e.g. the "more games" entries (/redeem/item0.png, /redeem/item0.txt).
public class FileServer : LocalServer
{
    public FileServer(Dictionary<string, byte[]> files)
        : base((request, body) => files.TryGetValue(request.Url.AbsolutePath, out byte[] file) ? (200, file) : (404, new byte[0]))
    {
    }
}
