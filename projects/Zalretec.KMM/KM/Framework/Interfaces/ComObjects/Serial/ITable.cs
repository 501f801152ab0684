/*
 * Members shared by all serial tables: command string, identifier, information text, required user
 * level and optional tag.
 */
namespace Zalretec.KM.Framework.Interfaces.ComObjects.Serial
{
	using Zalretec.KM.Framework.Enumerations;

	public interface ITable
	{
		string Command { get; }

		string Identifier { get; }

		string Information { get; }

		UserLevel UserLevel { get; }

		KMMTag? KMMTag { get; }
	}
}
