// Stand-in for UnityEngine.WWW and WWWForm (Unity is not rebuilt): a real HTTP POST of the form's
// url-encoded bytes, sent on a background task; the script polls isDone.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        private readonly StringBuilder body = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0)
            {
                body.Append('&');
            }
            body.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(body.ToString()); }
        }
    }

    public sealed class WWW : IDisposable
    {
        // No proxy: the game server stand-in listens on the loopback address.
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false });
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool done;
        private string body = "";
        private string failure;

        /// <summary>
        /// Every request in this stub is a POST of a form, while Unity's WWW also has a constructor
        /// that takes only a URL and sends a GET.
        /// </summary>
        public WWW(string url, WWWForm form)
        {
            ByteArrayContent content = new ByteArrayContent(form.data);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await client.PostAsync(url, content, cancel.Token))
                    {
                        body = await response.Content.ReadAsStringAsync(cancel.Token);
                        if (!response.IsSuccessStatusCode)
                        {
                            failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    failure = e.Message;
                }
                done = true;
            });
        }

        public bool isDone
        {
            get { return done; }
        }

        // Null on a 2xx answer.
        public string error
        {
            get { return done ? failure : null; }
        }

        public string text
        {
            get { return done ? body : ""; }
        }

        public void Dispose()
        {
            cancel.Cancel();
        }
    }
}
