/*
 * Sends one script call to a fixed HTTPS endpoint as a multipart form and returns the response
 * body as a string. The form carries a JSON request part built from path and method, the raw
 * params JSON, the caller's platform and identity, a sign string and any file attachments. Null
 * signParts and attachments are treated as empty. A non-success status throws
 * HttpRequestException.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Threading;

using Jint;
using Newtonsoft.Json.Linq;
using Remoting;

namespace CoreLib
{
	public class Network
	{
		public class ConditionToken
		{
			public ConditionToken(byte[] content, string name, string fileName)
			{
				Content = content; Name = name; FileName = fileName;
			}
			public byte[] Content { get; private set; }
			public string Name { get; private set; }
			public string FileName { get; private set; }
		}

		public static async Task<string> NavigateCondition
			(MenuItemService user, string timestamp, string path, string method, string parameters, string
			hash, string[] signParts, ConditionToken[] attachments, CancellationToken cancellationToken)
		{
			if (signParts == null)
				signParts = new string[] { };

			if (attachments == null)
				attachments = new ConditionToken[] { };

			using (var httpClient = new HttpClient())
			using (var formData = new MultipartFormDataContent())
			{
				// path and method are inserted without JSON escaping, so they must not contain
				// quotes or backslashes.
				formData.Add(new StringContent(string.Format(@"{{""request_method"":""script"",""path"":""{0}"",""method"":""{1}""}}", path, method), Encoding.UTF8, "application/json"), "request");

				formData.Add(new StringContent(parameters, Encoding.UTF8, "application/json"), "params");
				formData.Add(new StringContent(user.Platform, Encoding.UTF8, "application/json"), "platform");
				formData.Add(new StringContent(user.ToString(), Encoding.UTF8, "application/json"), "user");

				// Example: timestamp 1700, parts a=1 and b=2, and hash x give
				// "timestamp=1700,a=1b=2,hash=x"; with no parts the middle stays empty, as in
				// "timestamp=1700,,hash=x".
				formData.Add(new StringContent(string.Join(",", new string[] { $"timestamp={timestamp}", string.Join("", signParts), $"hash={hash}"}), Encoding.UTF8, "application/json"), "sign");
				for(int i = 0; i<attachments.Length; ++i)
				{
					var att = attachments[i];
					formData.Add(new ByteArrayContent(att.Content), att.Name, att.FileName);
				}
				formData.Headers.ContentType.CharSet = "";

				var request = new HttpRequestMessage(HttpMethod.Post, "https://server.example/api");
				request.Content = formData;
				// Credentials travel in the XAuth header as "basic " followed by the Base64 of a
				// fixed ASCII string.
				request.Headers.Add("XAuth", String.Format("basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes(
					"CLIENT_ID:CLIENT_SECRET"))));
				request.Headers.Add("UserAgent", $"{user.Platform} {user.ToString()}");

				var response = await httpClient.SendAsync(request, cancellationToken);
				var responseString = await response.Content.ReadAsStringAsync();

				// The body is read before the status check, but the exception text carries only
				// the status code and reason phrase.
				if (!response.IsSuccessStatusCode)
					throw new HttpRequestException(string.Concat("Server returns invalid data with status code: ", response.StatusCode, " and body of: ", response.ReasonPhrase));

				return responseString;
			}
		}
	}
}
