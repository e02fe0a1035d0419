/*
 * Subscriber kinds; the later names are aliases of the first four values.
 */
namespace AMSBusinessLayer
{
	public enum GlobalSubscriberType : int
	{
		gstRole,
		gstPerson,
		gstGroup,
		gstExternal,
		Role = gstRole,
		UserAccount = gstPerson,
		CompanyAccount = gstGroup,
		UserEmail = gstExternal
	}
}
