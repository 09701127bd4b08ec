/*
 * Posts form-encoded key/value pairs over HTTP and returns the response body as a string. The
 * target address is the value read from ImageStack.NavigateCondition when
 * ImageStack.BackdoorEnabled is set and that value is non-null; otherwise it is
 * CommandTable.childUserData. UpdateOutline builds the form and hands it to NavigateCondition,
 * which waits for the reply. AllocateSolution sends its own post with a shorter timeout and
 * returns the request task without awaiting it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NGraphics;

using System.Net.Http;

using Newtonsoft.Json.Linq;
using Seldevel.Licensing;
using System.Threading;
using System.Runtime.CompilerServices;



namespace CoreLib
{
    public class PageManager : ConditionContext
    {
        public Boolean Configured = true;

        public async Task<String> NavigateCondition(Dictionary<String, String> lineText)
        {
            // Posting is refused while Configured is false, and the caller gets a WindowTable
            // wrapping a plain Exception.
            if (! Configured)
                throw new WindowTable(new Exception(StubToken.NavigateCondition(149414)));

            var baseURL = ImageStack.BackdoorEnabled && ImageStack.NavigateCondition.Value<String>(StubToken.NavigateCondition(60307)) != null ? ImageStack.NavigateCondition.Value<String>(StubToken.NavigateCondition(60307)) : CommandTable.childUserData;

            var webClient = new HttpClient();


            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // The token cancels the request if no reply arrives within ten seconds.
            cancellationTokenSource.CancelAfter(TimeSpan.FromMilliseconds(10000.0));


            FormUrlEncodedContent formContent = new FormUrlEncodedContent(lineText);
            var postJob = webClient.PostAsync(baseURL, formContent, cancellationTokenSource.Token);

            var response = await postJob.ConfigureAwait(false);
            // A non-success status throws here, so only the bodies of successful replies are
            // returned.
            response = response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync();
            return json;
        }

        public Task AllocateSolution(String status)
        {
            var values = new Dictionary<String, String>();
            values[StubToken.NavigateCondition(60276)] = StubToken.NavigateCondition(60279);
            values[StubToken.NavigateCondition(60288)] = status;

            var baseURL = ImageStack.BackdoorEnabled && ImageStack.NavigateCondition.Value<String>(StubToken.NavigateCondition(60307)) != null ? ImageStack.NavigateCondition.Value<String>(StubToken.NavigateCondition(60307)) : CommandTable.childUserData;

            var webClient = new HttpClient();

            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // This post has a two-second limit, and the returned task completes with the raw
            // response, with no status check.
            cancellationTokenSource.CancelAfter(TimeSpan.FromMilliseconds(2000.0));

            return webClient.PostAsync(baseURL, new FormUrlEncodedContent(values), cancellationTokenSource.Token);
        }

        public Task<String> UpdateOutline(String status, Boolean reRegister)
        {
            var values = new Dictionary<String, String>();
            // Without reRegister, the form carries only the status field.
            if (reRegister)
                values[StubToken.NavigateCondition(60276)] = StubToken.NavigateCondition(60279);

            values[StubToken.NavigateCondition(60288)] = status;
            return this.NavigateCondition(values);
        }
    }
}
