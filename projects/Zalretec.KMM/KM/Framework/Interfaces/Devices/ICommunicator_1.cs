/*
 * Adds a comparable struct identifier to a communicator and makes communicators of the same
 * identifier type comparable.
 */
namespace Zalretec.KM.Framework.Interfaces.Devices
{
	using System;

	public interface ICommunicator<T> : ICommunicator, IArticle, IComparable<ICommunicator<T>> where T : struct, IComparable
	{
		T Identifier { get; }
	}
}
