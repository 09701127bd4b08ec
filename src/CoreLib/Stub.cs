/*
 * Rewrites a URI whose scheme starts with a configured prefix and whose host is in the tp list, as
 * long as rewriting is enabled through tq. The new URI keeps the scheme and, usually, the host,
 * and its path is a lowercased string formatted from four instance fields followed by the original
 * path and query. If the static firstName is set and the host starts with a given marker, the
 * host's first four characters are replaced by firstName and a separator. In every other case the
 * method returns null.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
	public class Stub
	{
		public string captionInstance;
		public string uriPosition;
		public string variableHeader;
		public string childUserData;
		public static string firstName;

		public List<string> tn = new List<string> { };
		public List<string> tp = new List<string> { };
		public bool tq = true;

		public Stub()
		{
			// Sets a default for one formatting field and three hosts whose URIs qualify for
			// rewriting.
			variableHeader = StubToken.NavigateCondition(7525);
			tp.Add(StubToken.NavigateCondition(7532));
			tp.Add(StubToken.NavigateCondition(7571));
			tp.Add (StubToken.NavigateCondition (7602));
		}

		public Uri NavigateCondition(Uri uri)
		{
			Uri newUri = null;

			if (uri.Scheme.StartsWith(StubToken.NavigateCondition(2203)))
			{
				if (tq)
				{
					if (tp.Contains(uri.Host))
					{
						// The format result is lowercased in full, including any values taken from
						// the four fields.
						string customData = string.Format(StubToken.NavigateCondition(7474), variableHeader, uriPosition, childUserData, captionInstance).ToLower();

						string hostUri = uri.Host;

						// firstName is static, so a host rename set through it applies to every
						// instance.
						if (!string.IsNullOrEmpty(firstName))
						{
							if (uri.Host.StartsWith(StubToken.NavigateCondition(7509)))
							{
								// Drops the host's first four characters and puts firstName and a
								// separator in their place.
								hostUri = string.Concat(firstName, StubToken.NavigateCondition(752), uri.Host.Substring(4));
							}
						}

						string path = uri.AbsolutePath;

						 // add the path
						string concat = string.Concat(customData, path); 
						if (!string.IsNullOrEmpty(uri.Query)) {
							concat = string.Concat(concat, uri.Query);
						}

						// concat is resolved against a base URI built from the scheme, a fixed
						// separator and the host, so how the base path combines with it follows
						// normal relative URI rules.
						newUri = new Uri(new Uri(string.Concat(uri.Scheme, StubToken.NavigateCondition(7518), hostUri)), concat);
					}
				}
			}

			return newUri;
		}
	}
}
