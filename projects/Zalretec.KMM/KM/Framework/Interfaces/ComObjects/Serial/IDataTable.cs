namespace Zalretec.KM.Framework.Interfaces.ComObjects.Serial
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Combines ITable metadata with enumeration over IDataPoint entries.
	/// </summary>
	public interface IDataTable : ITable, IEnumerable<IDataPoint>
	{
		/// <summary>
		/// Gets the <see cref="IDataPoint"/> with the specified indexer.
		/// </summary>
		/// <value>
		/// The <see cref="IDataPoint"/>.
		/// </value>
		/// <param name="indexer">The indexer.</param>
		/// <returns>The <see cref="IDataPoint"/> with the specified indexer.</returns>
		IDataPoint this[int indexer] { get; }

		DateTime Timestamp { get; }

		int Count { get; }

		/// <summary>
		/// Count and Length are separate values.
		/// </summary>
		int Length { get; }

		List<byte> RawValue { get; }

		/// <summary>
		/// Returns a bool rather than throwing on every outcome.
		/// </summary>
		bool Update();
	}
}
