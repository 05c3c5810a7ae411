// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest and UnityEngine.WWWForm (engine not
// rebuilt): Post really sends the form's fields, url-encoded, with System.Net.Http in the background;
// the operation that SendWebRequest returns is done on the first frame after the reply (or failure). A host may send
// the requests for a host name to another address (hostAddresses, not a Unity API), e.g. a service's local replacement.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient();

        // Not a Unity API: host name -> address (scheme, host, port) that takes its requests; the path and query stay.
        public static readonly Dictionary<string, string> hostAddresses = new Dictionary<string, string>();
        readonly string url;
        readonly WWWForm form;

        UnityWebRequest(string url, WWWForm form)
        {
            var uri = new Uri(url);
            this.url = hostAddresses.TryGetValue(uri.Host, out var to) ? to.TrimEnd('/') + uri.PathAndQuery : url;
            this.form = form;
        }

        public Result result { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, formData);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var task = Send();
            Action poll = null;
            poll = () =>
            {
                if (!task.IsCompleted) return;
                EngineHost.onUpdate -= poll;
                op.Finish();
            };
            EngineHost.onUpdate += poll;
            return op;
        }

        async Task Send()
        {
            try
            {
                using var reply = await client.PostAsync(url, new FormUrlEncodedContent(form?.fields ?? new List<KeyValuePair<string, string>>()));
                if (reply.IsSuccessStatusCode) result = Result.Success;
                else
                {
                    error = $"HTTP/1.1 {(int)reply.StatusCode} {reply.ReasonPhrase}";
                    result = Result.ProtocolError;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
        }
    }
}
