// Stand-in for Google Forms, the service that the game posts its analytics, playtest and bug-report forms to
// (https://docs.google.com/forms/u/0/d/e/<form id>/formResponse): it can't be had here. A small HTTP listener on this
// machine that accepts a formResponse POST of url-encoded fields, keeps each response's form id and fields, and answers
// as the service does: 200 with the "response recorded" page; another method gets 405, another path 404. A host points
// the forms' host at it (UnityWebRequest.hostAddresses).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

public static class GoogleForms
{
    public const string Host = "docs.google.com";

    public class Response
    {
        public string formId;
        public List<KeyValuePair<string, string>> fields;

        public string this[string entry] => fields.FirstOrDefault(f => f.Key == entry).Value;
    }

    static readonly Regex formResponse = new Regex(@"^/forms/(u/\d+/)?d/e/([^/]+)/formResponse$");
    static readonly List<Response> responses = new List<Response>();
    static HttpListener listener;

    public static string address { get; private set; }

    // The responses received so far, in order.
    public static List<Response> received
    {
        get { lock (responses) return responses.ToList(); }
    }

    // Starts the listener once per process, on a free local port; returns its address.
    public static string Start()
    {
        if (listener != null) return address;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        address = $"http://127.0.0.1:{port}";
        listener = new HttpListener();
        listener.Prefixes.Add(address + "/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                try { Answer(context); }
                catch (HttpListenerException) { } // the client went away: the next request is served all the same
            }
        });
        return address;
    }

    static void Answer(HttpListenerContext context)
    {
        var match = formResponse.Match(context.Request.Url.AbsolutePath);
        var reply = context.Response;
        if (!match.Success) reply.StatusCode = 404;
        else if (context.Request.HttpMethod != "POST") reply.StatusCode = 405;
        else
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            var fields = HttpUtility.ParseQueryString(body);
            var response = new Response
            {
                formId = match.Groups[2].Value,
                fields = fields.AllKeys.Select(k => new KeyValuePair<string, string>(k, fields[k])).ToList(),
            };
            lock (responses) responses.Add(response);
            var page = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><title>Form</title></head><body><div>Your response has been recorded.</div></body></html>");
            reply.ContentType = "text/html; charset=utf-8";
            reply.OutputStream.Write(page, 0, page.Length);
        }
        reply.Close();
    }
}
