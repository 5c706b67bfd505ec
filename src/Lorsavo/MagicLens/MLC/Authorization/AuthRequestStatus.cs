namespace Lorsavo.MagicLens.MLC.Authorization
{
	/// <summary>
	/// Describes the response state of an authentication request. 
	/// </summary>
	public enum AuthRequestStatus
	{
		/// <summary>
		/// The authentication was succeeded.
		/// </summary>
		LoginSuccessful = 0,

		/// <summary>
		/// The authentication was failed because the provided credentials were invalid. (In this case the response has 401 and a error text (optional)).
		/// </summary>
		InvalidUserOrPassword = 1,

		/// <summary>
		/// The authentication was failed because the provided user is not part of the agency. (In this case the response has 401 and a error text (optional)).
		/// </summary>
		MissingRight = 2,

		/// <summary>
		/// !! ERROR !! 
		/// </summary>
		ServerError = 3,
	}
}
