/*
 * Integer codes used by the SMS wrapper for program, advertisement and package flags, package
 * source types, access rights and data share types.
 */
namespace AdminStudio.SMS
{
	public enum ProgramFlags:int
	{
		DISABLED			= 12,
		UNATTENDED			= 13,
		USERCONTEXT			= 14,
		ADMINRIGHTS			= 15,
		EVERYUSER			= 16,
		NOUSERLOGGEDIN		= 17,
		OKTOQUIT			= 18,
		OKTOREBOOT			= 19,
		USEUNCPATH			= 20,
		PERSISTCONNECTION	= 21,
		RUNMINIMIZED		= 22,
		RUNMAXIMIZED		= 23,
		HIDEWINDOW			= 24,
		OKLOGOFF			= 25,
		RUNACCOUNT			= 26,
		ANY_PLATFORM		= 27,
		STILL_RUNNING		= 28,
		SUPPORT_UNINSTALL	= 29
	}

	public enum AdvtFlags:int
	{
		IMMEDIATE			=	 5,
		ONSYSTEMSTARTUP		=	 8,
		ONUSERLOGON			=	 9,
		ONUSERLOGOFF		=	 10,
		NO_DISPLAY			=	 25,
		ONSLOWNET			=	 26
	}

	public enum PackageFlags:int
	{
		USE_SPECIAL_MIF		= 29
	}

	/// <summary>
	/// Only the first member is given a value; the rest follow as 1, 2 and 3.
	/// </summary>
	public enum PkgSrcTypes:int
	{
		STORAGE_NEEDS_SPECIFYING = 0,
		STORAGE_NO_SOURCE,
		STORAGE_DIRECT,
		STORAGE_COMPRESS
	}

	public enum PackageAccessFlags:int
	{
		READ				= 0,
		WRITE				= 1,
		EXECUTE				= 2,
		CREATE				= 3,
		DELETE				= 4,
		VIEW_FOLDERS		= 5,
		VIEW_FILES			= 6,
		CHANGE_PERMISSIONS	= 7,
		CHANGE_ATTRIBUTES	= 8
	}

	/// <summary>
	/// Unlike PackageAccessFlags, these members carry explicit values that do not follow the 0 to 8
	/// sequence.
	/// </summary>
	public enum ISPackageAccessFlags :int
	{
		READ				= 101,
		CHANGE				= 383,
		FULL				= 511,
		NOACCESS			= 0
	}

	public enum DataShareType : int 
	{ 
		SHARE_COMMON		= 0x00000001,
		SHARE_SPECIFIC		= 0x00000002
	}
}
