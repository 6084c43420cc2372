// Stand-in for the maker's Chukeh library (not to be had): a static method run on a background thread.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using Chukeh.Data;

namespace Chukeh
{
    public class CThread
    {
        /// <summary>The method's status, which it sets as it goes and a page reads.</summary>
        public object Argument;

        /// <summary>A request of the thread's own: the page's Items, and its query and form values as Request.Params.</summary>
        public HttpContext Contexts;

        /// <summary>The session's values as they were when the thread was made.</summary>
        public CHash Sessions;

        readonly System.Threading.Thread Worker;

        /// <summary>Makes a thread for Method, copying what it reads of the current request, which ends before it does.</summary>
        public CThread(Action<CThread> Method)
        {
            HttpContext Context = HttpContext.Current;
            string Query = string.Empty;
            foreach (NameValueCollection Collection in new NameValueCollection[] { Context.Request.QueryString, Context.Request.Form })
                foreach (string Key in Collection.AllKeys)
                    if (Key != null) Query += (Query == string.Empty ? "" : "&") + HttpUtility.UrlEncode(Key) + "=" + HttpUtility.UrlEncode(Collection[Key]);
            Contexts = new HttpContext(new HttpRequest(string.Empty, Context.Request.Url.GetLeftPart(UriPartial.Path), Query), new HttpResponse(TextWriter.Null));
            foreach (DictionaryEntry Item in Context.Items) Contexts.Items[Item.Key] = Item.Value;
            Sessions = new CHash();
            foreach (string Key in Context.Session.Keys) Sessions[Key] = Context.Session[Key];
            Worker = new System.Threading.Thread(() => Method(this)) { IsBackground = true };
        }

        public void Start()
        {
            Worker.Start();
        }

        /// <summary>Whether the method is still running.</summary>
        public bool IsAlive
        {
            get { return Worker.IsAlive; }
        }
    }
}
