/*
 * Log severities rising from Verbose to Fatal. The last three names are aliases for existing
 * levels.
 */
namespace Zalretec.KM.Framework.Enumerations
{
	public enum LogLevel
	{
		Verbose,
		Debug,
		Information,
		Warning,
		Error,
		Fatal,

		Miscellaneous = Verbose,
		Info = Information,
		Critical = Fatal,
	}
}
