/*
 * Sends templated HTTP requests for alert events from a background worker. PerformStart creates
 * the queue and starts RestCallServicer on its own thread. PerformAction builds a request from the
 * current settings, enqueues it and signals _waitEvent. The servicer sends the head item and
 * removes it only after the send completes; otherwise it waits RetrySeconds and tries the same
 * item again. PerformStop cancels the token and sets both events so the worker wakes and exits,
 * while PerformTestAlert sends one request synchronously outside the queue and returns the
 * response text.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using System.Net.Http.Headers;
using CoreLib;
using Seldevel.Model;
using Seldevel.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Seldevel.Alerts.Actions {
    public class WebRestCall : AlertAction {

        /// <summary>
        /// One queued request: the URL with its query already rendered, and the body content, which
        /// is null for GET.
        /// </summary>
        private class RestRequestIem {
            public RestRequestIem () { }
			public string Address { get; set; }
            public HttpContent Data { get; set; }
        }

        public WebRestCall () { }

        /// <summary>
        /// Null until PerformStart runs, so PerformAction must not be called before start.
        /// </summary>
        private ConcurrentQueue<RestRequestIem> _restRequestQueue;
        /// <summary>
        /// Manual reset: it stays signalled while items may be pending, and the servicer resets it
        /// only after finding the queue empty.
        /// </summary>
        private readonly ManualResetEvent _waitEvent = new ManualResetEvent(initialState: false);
        /// <summary>
        /// Bounds the pause between retries; PerformStop sets it to end a pause early.
        /// </summary>
        private readonly AutoResetEvent _retryEvent = new AutoResetEvent(initialState: false);
        private readonly CancellationTokenSource _cancelToken = new CancellationTokenSource ();

        public override string TypeID => "restCall";
        public override string TypeName => "Web API call";

        [Setting ("https://api.rest-dummy.test/?hostname={{Host.PreferredName}}")]
        public string RestAddress { get; set; }

        [Setting ("GET")]
        public string RestMethod { get; set; }

        [Setting ("Form")]
        public string RestDataType { get; set; }

        [Setting ("example_only=true\ntarget_description={{Host.FullDisplayName}}\nmessage=Alert on {{DestinationHost.PreferredName}}!")]
        public string Body { get; set; }

        [Setting ("60")]
        public int RetrySeconds { get; set; }

        [Setting ("true")]
        public bool DiscardDuplicateFailures { get; set; }

        [Setting (0)]
        public double MaxRequestFrequency { get; set; }

        public DateTime LastRequestDateTime { get; set; }

        /// <summary>
        /// Counts triggers skipped because they fell inside the MaxRequestFrequency window.
        /// </summary>
        public int ConditionFailedCount { get; set; }

        public override string PerformTestAlert () {
            string description;
            try {
                // Runs the request on the thread pool and blocks on it; any failure is unwrapped
                // to its innermost exception, whose message becomes the result.
                description = Task.Run(async () => await PerformRestRequest(CreateRestRequestItem())).GetAwaiter().GetResult();
            }
            catch (Exception ex) {
                while (ex.InnerException != null) {
                    ex = ex.InnerException;
                }
                description = ex.Message;
            }
            if (description.Length > 1000) {
                description = description.Substring(0, 1000) + "...";
            }
            return description;
        }

        private RestRequestIem CreateRestRequestItem() {
            var builder = new UriBuilder(RestAddress);
            // Re-renders each query value: for hostname={{Host.PreferredName}} the value is
            // unescaped, rendered and escaped again, while the name is kept as written.
            var query = builder.Query.TrimStart('?');
            var pairs = query.Split('&');
            var sb = new StringBuilder ();
            foreach (var pair in pairs) {
                if (!string.IsNullOrEmpty(pair)) {
                    var pos = pair.IndexOf('=');
                    if (sb.Length > 0) {
                        sb.Append("&");
                    }
                    // Pairs without '=' or starting with '=' (pos 0) are copied unchanged; empty
                    // pairs, such as those from "&&", are dropped.
                    if (pos > 0) {
                        var partValue = Uri.UnescapeDataString(pair.Substring(pos + 1));
                        if (this.MaxRequestFrequency > 0) {
                            partValue = Uri.EscapeDataString(RenderTemplate(partValue));
                        }
                        else {
                            var tds = CreateDefaultTemplateDataSource();
                            tds.ConditionFailedCount = this.ConditionFailedCount;
                            partValue = Uri.EscapeDataString(RenderTemplate(partValue, tds));
                        }

                        sb.Append(pair.Substring(0, pos) + "=" + partValue);
                    }
                    else {
                        sb.Append(pair);
                    }
                }
            }
            builder.Query = sb.ToString();
            var url = builder.ToString();
            var restContent = (HttpContent)null;
            // Every method other than exactly "GET" gets a body built from Body and RestDataType.
            if (this.RestMethod != "GET") {
                    restContent = this.GetBody(this.Body, this.RestDataType);
            }

            var item = new RestRequestIem {
                Address = url,
                Data = restContent
            };
            return item;
        }
        
        private async Task<string> PerformRestRequest (RestRequestIem restRequestItem) {
            string content;
            try {
                var httpRequestMessage = new HttpRequestMessage (new HttpMethod (this.RestMethod), restRequestItem.Address);
                // Credentials in the URL's user-info part (user:pass before the host) are sent as
                // a Basic Authorization header holding the Base64 of their ASCII bytes.
                var userInfo = new Uri(restRequestItem.Address).UserInfo;
                if (!string.IsNullOrEmpty(userInfo)) {
                    var authorizationParameter = Convert.ToBase64String(Encoding.ASCII.GetBytes(userInfo));
                    httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue ("Basic", authorizationParameter);
                }
                if (restRequestItem.Data != null) {
                    httpRequestMessage.Content = restRequestItem.Data;
                }
                var httpClient = new HttpClient (new HttpClientHandler ());

            // Recorded before sending, so a request that fails still starts a new throttling
            // window.
            this.LastRequestDateTime = DateTime.Now;
            // SendAsync does not throw for error status codes, so a 500 reply counts as delivered
            // and is dequeued by the servicer; only transport failures propagate.
            var result = await httpClient.SendAsync(httpRequestMessage);
                // The result text starts with the numeric and named status, for example "404
                // NotFound", followed by two newlines and the response body.
                var statusDescription = $"{(int)result.StatusCode} {result.StatusCode}{Environment.NewLine}{Environment.NewLine}";
                try {
                    var responseText = await result.Content.ReadAsStringAsync();
                    content = statusDescription + responseText;
                }
                catch (Exception ex) {
                    content = statusDescription + ex.Message;
                }
            }
            catch {
                // The foreground method will output exceptions
                throw;
            }
            return content;
        }

        private HttpContent BodyAsFormContent(string body)
        {
            var data = new System.Collections.Generic.Dictionary<string, string>();
            // Form bodies are one name=value per line; each line is split at its first '=', so
            // a=b=c sends a with value b=c.
            var pairs = body.Split(new[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < pairs.Length; i++) {
                var p = pairs[i];

                if (!string.IsNullOrEmpty(p.Trim())) {
                    var split = p.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (split.Length == 2) {
                        // Only values containing "{{" are rendered; the key is trimmed but the
                        // value is not.
                        if (split[1].Contains(@"{{")) {
                            // Detect per-parameter if it needs to be rendered or if it can be passed as-is
                            data[split[0].Trim()] = this.RenderTemplate(split[1]);
                        }
                        else {
                            data[split[0].Trim()] = split[1];
                        }
                    }
                    else {
                        // A line like "flag" or "flag=" sends flag with an empty value; a repeated
                        // name keeps the last line's value.
                        data[split[0].Trim()] = "";
                    }
                }
            }

            return new FormUrlEncodedContent(data);
        }

        /// <summary>
        /// Walks the token tree in place: string property values containing "{{" are replaced by
        /// their rendered text, and object or array values are walked recursively, since
        /// enumerating a JProperty yields its value.
        /// </summary>
        private void RenderJsonAsTemplates(JToken input) {
            foreach (var property in input) {
                var jp = property as JProperty;
                if (jp != null) {
                    switch (jp.Value.Type) {
                        case JTokenType.String:
                            if (jp.Value.ToString().Contains(@"{{")) {
                                jp.Value = this.RenderTemplate(jp.Value.ToString());
                            }
                            break;
                        case JTokenType.Object:
                            RenderJsonAsTemplates(jp);
                            break;
                        case JTokenType.Array:
                            RenderJsonAsTemplates(jp);
                            break;
                    }
                }
                else if (property is JContainer)
                {
                    RenderJsonAsTemplates(property);
                }
            }
        }

        private HttpContent GetBody(string body, string type = null) {
            // Type names are compared case-sensitively; null, empty and "Form" give form encoding,
            // and an unrecognised type is passed through as the media type of a text body.
            if (string.IsNullOrEmpty(type) || type == "Form") {
                return this.BodyAsFormContent(body);
            }
            if (type == "JSON") {
                return this.BodyAsJson(body);
            }
            else if (type == "XML") {
                return this.BodyAsXML(body);
            }
            else if (type == "HTML") {
                return this.BodyAsStringType(body, "html"); 
            }
            else if (type == "Plain") {
                return this.BodyAsStringType(body, "plain");
            }

            return this.BodyAsStringType(body, type);
        }

        private StringContent BodyAsJson(string body)
        {
            // The body must parse as a JSON object; a top-level array or invalid JSON throws
            // before any request is queued.
            var jo = JObject.Parse(body);
            this.RenderJsonAsTemplates(jo);
            return new StringContent(JsonConvert.SerializeObject(jo), Encoding.UTF8, "application/json");
        }

        private StringContent BodyAsXML (string body) {
            // With no resolver and DTDs ignored, loading the body fetches no external resources.
            var xpathDocument = new XmlDocument { XmlResolver = null };
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create (new System.IO.MemoryStream (Encoding.UTF8.GetBytes (body)), readerSettings)) {
                xpathDocument.Load (reader);
            }
            var navigator = xpathDocument.CreateNavigator ();
            // Renders every element text node that contains "{{", rewriting the loaded document in
            // place before navigator.OuterXml serializes it.
            foreach (XPathNavigator node in navigator.Select ("//*/text()")) {
                if (node.Value?.Contains(@"{{") ?? false) {
                    node.SetValue (this.RenderTemplate(node.Value));
                }
            }
            foreach (XPathNavigator node in navigator.Select ("/*/@*|//*/@*")) {
                if (node.HasAttributes) {
                    var attributeNav = node.Clone();
                    bool hasAttributes = attributeNav.MoveToFirstAttribute ();
                    while (hasAttributes) {
                        if (attributeNav.Value?.Contains(@"{{") ?? false) {
                            attributeNav.SetValue (this.RenderTemplate(attributeNav.Value));
                        }
                        hasAttributes = attributeNav.MoveToNextAttribute();
                    }
                }
            }
            return new StringContent (navigator.OuterXml, Encoding.UTF8, "application/xml");
        }

        private StringContent BodyAsStringType(string body, string type) {
            if (body.Contains(@"{{")) {
                body = RenderTemplate(body);
            }
            return new StringContent(body, Encoding.UTF8, type);
        }

        private void RestCallServicer()
        {
            while (true) {
                // Blocks until PerformAction or PerformStop signals; cancellation is checked on
                // every wake-up.
                _waitEvent.WaitOne();
                if (_cancelToken.IsCancellationRequested) {
                    return;
                }
                // Peeks rather than dequeues, so a failed request stays at the head and requests
                // go out in order.
                if (!_restRequestQueue.TryPeek(out var restRequestItem)) {
                    _waitEvent.Reset();
                }
                else {
                    try {
                        // Blocks this worker thread until the send completes; exceptions arrive
                        // wrapped in an AggregateException and land in the catch.
                        PerformRestRequest(restRequestItem).Wait();
                        _restRequestQueue.TryDequeue(out restRequestItem);
                    }
                    catch (Exception) {
                        // Waits RetrySeconds (60 by default) or until PerformStop, then loops;
                        // _waitEvent is still set, so the same item is retried at once.
                        _retryEvent.WaitOne(TimeSpan.FromSeconds(this.RetrySeconds));
                    }
                }            }
        }
        /// <summary>
        /// state and didChange are not examined: every call is a candidate request, filtered only
        /// by the duplicate and frequency rules below.
        /// </summary>
        public override void PerformAction (AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs) {
            LastPerformResultDescription = "No action performed";

            if (this.DiscardDuplicateFailures) {
                // Any item still queued, including one waiting to be retried, causes this trigger
                // to be dropped without counting it.
                if (this._restRequestQueue.IsEmpty == false) {
                    //We only send one failure per trace if already failing
                    return;
                }
            }

            if (MaxRequestFrequency > 0) {
                // Example: with MaxRequestFrequency 30 and the last send at t, traces dated up to
                // t+30s inclusive are suppressed and counted, and the first later one sends.
                var lastRequestExpireDateTime = this.LastRequestDateTime.ToUniversalTime() + TimeSpan.FromSeconds(this.MaxRequestFrequency);
                if (lastRequestExpireDateTime >= traceEventArgs.TraceDate.ToUniversalTime()) {
                    this.ConditionFailedCount++;
                    return;
                }
            }
            var restRequestItem = this.CreateRestRequestItem();
            // The count of suppressed triggers is cleared once the request carrying it is built.
            this.ConditionFailedCount = 0;
            this._restRequestQueue.Enqueue(restRequestItem);
            this._waitEvent.Set();
        }

        protected override void PerformStart () {
            this._restRequestQueue = new ConcurrentQueue<RestRequestIem>();
            // LongRunning because the loop blocks its thread for the action's whole lifetime.
            var postStaleUploadTask = Task.Factory.StartNew(this.RestCallServicer, TaskCreationOptions.LongRunning);
        }

        protected override void PerformStop () {
            // Cancelling before setting both events means the woken servicer sees the request and
            // returns instead of sending again.
            this._cancelToken.Cancel();
            this._waitEvent.Set();
            this._retryEvent.Set();
        }
    }
}
