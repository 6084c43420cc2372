using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace TeldeRen.Tests
{
    /// <summary>A visitor of the site that test.sh starts (port TELDEREN_PORT, else 8091), keeping its cookies.</summary>
    public class Browser
    {
        public static readonly string Address = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("TELDEREN_PORT") ?? "8091");
        readonly HttpClient Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });

        /// <summary>The page's text, after the redirects it makes.</summary>
        public string Get(string Url)
        {
            HttpResponseMessage Response = Client.GetAsync(Address + Url).Result;
            return Response.StatusCode == HttpStatusCode.Redirect ? Get(Location(Response)) : Response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Signs in on SignIn.aspx and gives where the page redirects to.</summary>
        public string SignIn(string Username, string Password)
        {
            return Post("/Main/Member/SignIn.aspx", "Action", "SignIn", "Username", Username, "Password", Password);
        }

        /// <summary>The bytes the address answers with.</summary>
        public byte[] GetBytes(string Url)
        {
            return Client.GetByteArrayAsync(Address + Url).Result;
        }

        /// <summary>Posts the fields, with a VerityId taken from the page, and gives where the page redirects to.</summary>
        public string Post(string Url, params string[] NameValues)
        {
            return Send(Url, Form(Url, NameValues));
        }

        /// <summary>Posts the fields to a page that answers with itself, and gives its text.</summary>
        public string PostPage(string Url, params string[] NameValues)
        {
            return Client.PostAsync(Address + Url, Form(Url, NameValues)).Result.Content.ReadAsStringAsync().Result;
        }

        public string PostFile(string Url, string Field, string FileName, byte[] Data, params string[] NameValues)
        {
            MultipartFormDataContent Content = Form(Url, NameValues);
            Content.Add(new ByteArrayContent(Data), Field, FileName);
            return Send(Url, Content);
        }

        MultipartFormDataContent Form(string Url, string[] NameValues)
        {
            MultipartFormDataContent Content = new MultipartFormDataContent();
            Content.Add(new StringContent(VerityId(Url)), "VerityId");
            for (int i = 0; i + 1 < NameValues.Length; i += 2) Content.Add(new StringContent(NameValues[i + 1]), NameValues[i]);
            return Content;
        }

        string Send(string Url, HttpContent Content)
        {
            HttpResponseMessage Response = Client.PostAsync(Address + Url, Content).Result;
            if (Response.StatusCode != HttpStatusCode.Redirect) throw new InvalidOperationException(Response.Content.ReadAsStringAsync().Result);
            return Location(Response);
        }

        string VerityId(string Url)
        {
            return Regex.Match(Get(Url), "name=\"VerityId\" value=\"([^\"]+)\"").Groups[1].Value;
        }

        static string Location(HttpResponseMessage Response)
        {
            Uri Target = Response.Headers.Location;
            return Target.IsAbsoluteUri ? Target.PathAndQuery : Target.OriginalString;
        }

        /// <summary>The text of the page's result line.</summary>
        public static string Result(string Page)
        {
            return Regex.Match(Page, "<p class=\"(?:ok|error)\">(.*?)</p>").Groups[1].Value;
        }
    }
}
