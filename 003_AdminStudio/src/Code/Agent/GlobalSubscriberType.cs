namespace AMSBusinessLayer
{
	public enum GlobalSubscriberType : int
	{
		gstRole,
		gstPerson,
		gstGroup,
		gstExternal
	}
}
