/*
 * Table whose received byte lists arrive through EventReceived. Subscribe and Unsubscribe report
 * success as bool.
 */
namespace Zalretec.KM.Framework.Interfaces.ComObjects.Serial
{
	using System;
	using System.Collections.Generic;

	public interface IEventTable : ITable
	{
		bool Subscribed { get; }

		event EventHandler<List<byte>> EventReceived;

		byte Length { get; }

		bool Subscribe();

		bool Unsubscribe();
	}
}
