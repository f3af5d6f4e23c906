/*
 * Extension methods send GET, POST and PUT requests: each turns the URL string into a Uri through
 * one private helper, then returns the client's matching task unawaited.
 */
using Evribex.Tracking.Logistic.Mobile.Communication;
using System.Threading.Tasks;

namespace Evribex.Tracking.Logistic.Mobile.Communication
{
    using System;
    using System.Net.Http;

    public static class HttpClientHelper
    {
        /// <summary>
        /// Only absolute URLs pass; relative or malformed strings throw UriFormatException here,
        /// before any request is sent.
        /// </summary>
        private static Uri TweakHeaderDbg(this HttpClient client, string url)
        {
            return new Uri(url);
        }

        public static Task<HttpResponseMessage> GetX(this HttpClient httpClient, string url) =>
            httpClient.GetAsync(TweakHeaderDbg(httpClient, url));

        public static Task<HttpResponseMessage> PostX(this HttpClient httpClient, string url, HttpContent httpContent) =>
            httpClient.PostAsync(TweakHeaderDbg(httpClient, url), httpContent);

        public static Task<HttpResponseMessage> PutX(this HttpClient httpClient, string url, HttpContent httpContent) =>
            httpClient.PutAsync(TweakHeaderDbg(httpClient, url), httpContent);

    }
}
