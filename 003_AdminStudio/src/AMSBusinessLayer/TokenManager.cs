using System;
using System.Collections.Generic;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Single sign-on certificate tokens: each token this server issued lives until its expiry; a sign-on with it
	/// is accepted while it lives. No code here issues one, so a sign-on by certificate is refused.
	/// </summary>
	public static class TokenManager
	{
		private static readonly Dictionary<string, DateTime> s_tokens = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

		/// <summary>True while the token is one this server issued and it has not expired.</summary>
		public static bool IsValidCertToken(string cert)
		{
			if (string.IsNullOrEmpty(cert))
				return false;
			lock (s_tokens)
			{
				DateTime expiresUtc;
				return s_tokens.TryGetValue(cert, out expiresUtc) && expiresUtc > DateTime.UtcNow;
			}
		}

		/// <summary>Drops the expired tokens.</summary>
		public static void HouseKeeping()
		{
			lock (s_tokens)
			{
				List<string> expired = new List<string>();
				foreach (KeyValuePair<string, DateTime> pair in s_tokens)
					if (pair.Value <= DateTime.UtcNow)
						expired.Add(pair.Key);
				foreach (string key in expired)
					s_tokens.Remove(key);
			}
		}
	}
}
