using System;
using System.Collections.Generic;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Single sign-on certificate tokens handed to a trusted client (e.g. the automation job of a request):
	/// each token stands for one person for a limited time; a sign-on with it is accepted while it lives.
	/// </summary>
	public static class TokenManager
	{
		private class CertToken
		{
			public string PersonID;
			public DateTime ExpiresUtc;
		}

		private static readonly Dictionary<string, CertToken> s_tokens = new Dictionary<string, CertToken>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Default life of a token (appSetting CertTokenLifetimeMinutes, else 60 minutes).</summary>
		public static TimeSpan Lifetime
		{
			get
			{
				int minutes;
				if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings["CertTokenLifetimeMinutes"], out minutes) || minutes <= 0)
					minutes = 60;
				return TimeSpan.FromMinutes(minutes);
			}
		}

		/// <summary>Issues a new token for a person.</summary>
		public static string CreateCertToken(string personID)
		{
			string token = Guid.NewGuid().ToString("N");
			lock (s_tokens)
				s_tokens[token] = new CertToken { PersonID = personID, ExpiresUtc = DateTime.UtcNow.Add(Lifetime) };
			return token;
		}

		/// <summary>True while the token is one this server issued and it has not expired.</summary>
		public static bool IsValidCertToken(string cert)
		{
			if (string.IsNullOrEmpty(cert))
				return false;
			lock (s_tokens)
			{
				CertToken token;
				return s_tokens.TryGetValue(cert, out token) && token.ExpiresUtc > DateTime.UtcNow;
			}
		}

		/// <summary>Drops the expired tokens.</summary>
		public static void HouseKeeping()
		{
			lock (s_tokens)
			{
				List<string> expired = new List<string>();
				foreach (KeyValuePair<string, CertToken> pair in s_tokens)
					if (pair.Value.ExpiresUtc <= DateTime.UtcNow)
						expired.Add(pair.Key);
				foreach (string key in expired)
					s_tokens.Remove(key);
			}
		}
	}
}
