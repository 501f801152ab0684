/*
 * Holds the article identity shared by firmware, bootloaders and communicators: number, index,
 * designation, description and product name. These values are set internally or copied from
 * another IArticle.
 */
using Zalretec.KM.Framework.Interfaces;
using System;

namespace Zalretec.KMAPI.HAL
{
    public abstract class Article : IArticle
    {
        public Int32 ArticleNumber { get; internal set; }

        public Byte ArticleIndex { get; internal set; }

        public String ArticleDesignation { get; internal set; }

        public String ArticleDescription { get; internal set; }

        public String ProductName { get; internal set; }

		#region Constructors

		/// <summary>
		/// Copies all five identity values from any IArticle. Derived copy constructors reach this
		/// first and then add their own fields.
		/// </summary>
		protected internal Article(IArticle other)
        {
            ArticleNumber = other.ArticleNumber;
            ArticleIndex = other.ArticleIndex;
            ArticleDesignation = other.ArticleDesignation;
            ArticleDescription = other.ArticleDescription;
            ProductName = other.ProductName;
		}

		public Article()
		{    
		}
		#endregion
	}
}
