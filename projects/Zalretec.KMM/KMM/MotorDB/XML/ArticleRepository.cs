/*
 * Adds article-number lookups to the XML repositories by filtering the dictionary from GetAll in
 * memory, so each call reads and deserializes the whole file. The two-argument form returns the
 * first match or null.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.XML
{
    public abstract class XmlArticleRepository<T> : XmlRepository<T> where T : ArticleEntity
    {
        public XmlArticleRepository(string directoryPath) : base(directoryPath) { }

        public IEnumerable<T> GetByArticleNumber(int articleNumber)
        {
            return GetAll().Values.Where(e => e.ArticleNumber == articleNumber);
        }

        public T GetByArticleNumber(int articleNumber, byte articleIndex)
        {
            return (GetAll()).Values.FirstOrDefault(e => e.ArticleNumber == articleNumber && e.ArticleIndex == articleIndex);
        }



    }



}
