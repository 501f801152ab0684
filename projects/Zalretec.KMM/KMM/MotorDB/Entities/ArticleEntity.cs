/*
 * Base for catalogue entries identified by an article number and index, adding designation,
 * description and product name columns to the inherited ID. Instances compare equal only when ID,
 * ArticleNumber and ArticleIndex all match, and the text columns play no part in equality.
 */
using System;
using System.Xml.Serialization;
using Zalretec.KM.Framework.Interfaces;

namespace Zalretec.KMM.MotorDB.Entities
{
    public abstract class ArticleEntity : Entity, IArticle
    {
        #region Properties

        [Column("ArticleNumber", true)]
        [XmlAttribute("ArticleNumber")]
        public int ArticleNumber { get; set; }

        [Column("ArticleIndex", true)]
        [XmlAttribute("ArticleIndex")]
        public byte ArticleIndex { get; set; }

        [Column("Designation", true)]
        [XmlAttribute("Designation")]
        public string ArticleDesignation { get; set; } = string.Empty;

        [Column("Description", false)]
        [XmlAttribute("Description")]
        public string ArticleDescription { get; set; } = string.Empty;

        [Column("ProductName", true)]
        [XmlAttribute("ProductName")]
        public string ProductName { get; set; } = string.Empty;
        #endregion


        public static bool operator ==(ArticleEntity a, ArticleEntity b)
        {
            // Each term is a lifted comparison of nullable ints. Two null references give null ==
            // null on every term and so compare equal, while a null and an instance compare
            // unequal.
            return a?.ID == b?.ID && a?.ArticleNumber == b?.ArticleNumber && a?.ArticleIndex == b?.ArticleIndex;
        }

        public static bool operator !=(ArticleEntity a, ArticleEntity b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so instances of two different subclasses with
            // the same ID and article fields are still unequal.
            if ((obj == null) || (!GetType().Equals(obj.GetType())))
            {
                return false;
            }

            ArticleEntity article = (ArticleEntity)obj;
            return (this.ID == article.ID) && (this.ArticleNumber == article.ArticleNumber) && (this.ArticleIndex == article.ArticleIndex);
        }

        public override int GetHashCode()
        {
            // Adds the ID hash from Entity to the hashes of the article fields, and hashes a null
            // string as an empty string.
            return base.GetHashCode() + 
                   ArticleNumber.GetHashCode() +
                   ArticleIndex.GetHashCode() +
                   (ArticleDesignation?.GetHashCode() ?? string.Empty.GetHashCode()) +
                   (ArticleDescription?.GetHashCode() ?? string.Empty.GetHashCode()) +
                   (ProductName?.GetHashCode() ?? string.Empty.GetHashCode());
        }
    }
}
