/*
 * Template copy destinations: this database, another database, or an SQL file.
 */
namespace AdminStudio.Global
{
    public enum TemplateCopyTarget : int
	{
		SameDatabase = 0,
		AnotherDatabase = 1,
		SQLFile = 2
	}
}
