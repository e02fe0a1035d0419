namespace AMSBusinessLayer
{
	/// <summary>
	/// Single sign-on certificate tokens. No code here issues one, so none is valid: a sign-on by
	/// certificate is refused, and there is no expired token to drop.
	/// </summary>
	public static class TokenManager
	{
		/// <summary>False: this server issued no certificate token.</summary>
		public static bool IsValidCertToken(string cert)
		{
			// Every certificate is refused, whatever its value, because nothing here issues a
			// token it could match.
			return false;
		}

		/// <summary>Drops the expired tokens: there are none.</summary>
		public static void HouseKeeping()
		{
		}
	}
}
