/*
 * Command table contract: an indexable, enumerable set of data points with hint and warning texts.
 * Send takes placeholder strings.
 */
namespace Zalretec.KM.Framework.Interfaces.ComObjects.Serial
{
	using System;
	using System.Collections.Generic;

	public interface ICommandTable : ITable, IEnumerable<IDataPoint>
	{
		IDataPoint this[int indexer] { get; }

		DateTime Timestamp { get; }

		string Hint { get; }

		string Warning { get; }

		int Count { get; }

		int Length { get; }

		void Send(params string[] placeholders);
	}
}
