/*
 * Plain settable container for a sequence's version, description, C source text and three function
 * strings.
 */
namespace Zalretec.KM.Framework.Sequencer
{
	using System;

	public class SequenceInC
	{
		public Version Version { get; set; }
		public string Description { get; set; }
		public string CFileString { get; set; }
		public string UserFunctionOne { get; set; }
		public string UserFunctionTwo { get; set; }
		public string ErrorFunction { get; set; }
	}
}
