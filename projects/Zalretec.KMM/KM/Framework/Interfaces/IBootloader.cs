namespace Zalretec.KM.Framework.Interfaces
{
	/// <summary>
	/// Adds only a file name to the article data.
	/// </summary>
	public interface IBootloader : IArticle
	{
		/// <summary>
		/// Gets the file name.
		/// </summary>
		/// <value>
		/// The file name.
		/// </value>
		string FileName { get; }
	}
}
