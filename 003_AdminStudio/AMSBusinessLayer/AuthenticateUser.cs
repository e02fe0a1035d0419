namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for IAuthenticateUser.
	/// </summary>
	public interface IAuthenticateUser
	{
		/// <summary>
		/// Only the contract is declared; lock state and roles are queried separately from
		/// Authenticate.
		/// </summary>
		bool Authenticate();
		bool IsLocked();
		string GetRoles();
		Person GetUser();
	}
}
