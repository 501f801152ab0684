namespace Zalretec.KM.Framework.Interfaces
{
	/// <summary>
	/// Shared by communicators, firmware, the bootloader and motors. ArticleIndex is a byte, so its
	/// range is 0–255.
	/// </summary>
	public interface IArticle
	{
		/// <summary>
		/// Get the hardware/ software variants Article Number
		/// </summary>
		int ArticleNumber { get; }

		/// <summary>
		/// Get the hardware/ software variants Article Index
		/// </summary>
		byte ArticleIndex { get; }

		/// <summary>
		/// Get the hardware/ software variants Article Designation
		/// </summary>
		string ArticleDesignation { get; }

		/// <summary>
		/// Get the hardware/ software variants Description
		/// </summary>
		string ArticleDescription { get; }

		/// <summary>
		/// Get the hardware/ software variants Product name
		/// </summary>
		string ProductName { get; }
	}
}
