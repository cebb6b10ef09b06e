// Stand-in for the Unity engine: WWW, real HTTP through HttpClient on a background task. A GET
// without a form, a form-urlencoded POST with one. isDone turns true once the answer is in; a
// coroutine that yields the WWW waits for it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        private static HttpClient _client = new HttpClient();

        private volatile bool _done;
        private string _text = "";
        private string _error;

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            Task.Run(delegate
            {
                try
                {
                    HttpResponseMessage response = form == null
                        ? _client.GetAsync(url).Result
                        : _client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
                    _text = response.Content.ReadAsStringAsync().Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    _error = e.GetBaseException().Message;
                }
                _done = true;
            });
        }

        public bool isDone
        {
            get { return _done; }
        }

        public string text
        {
            get { return _text; }
        }

        public string error
        {
            get { return _error; }
        }
    }

    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }
}
