/*
 * Adds article-number lookups to the MySQL repositories of article entities. Each query finds its
 * database column through the ColumnAttribute on the entity's ArticleNumber or ArticleIndex
 * property. It then builds a SELECT on the subclass's TableName and hands the command to the base
 * Parse.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;

using MySql.Data.MySqlClient;


namespace Zalretec.KMM.MotorDB.MySQL
{
    public abstract class MySqlArticleRepository<T> : MySqlRepository<T> where T : ArticleEntity
    {
        public MySqlArticleRepository(MySqlConnection connection) : base(connection) { }

        public IEnumerable<T> GetByArticleNumber(int articleNumber)
        {
            // The column name comes from the attribute, so renaming the property or removing its
            // attribute makes this line throw at run time.
            ColumnAttribute attribute = (ColumnAttribute)typeof(T).GetProperty("ArticleNumber").GetCustomAttribute(typeof(ColumnAttribute));
            MySqlCommand cmd = _Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE {attribute.ColumnName}={articleNumber}";

            return Parse(cmd);
        }

        public T GetByArticleNumber(int articleNumber, byte articleIndex)
        {
            ColumnAttribute attribute = (ColumnAttribute)typeof(T).GetProperty("ArticleNumber").GetCustomAttribute(typeof(ColumnAttribute));
            ColumnAttribute attribute2 = (ColumnAttribute)typeof(T).GetProperty("ArticleIndex").GetCustomAttribute(typeof(ColumnAttribute));
            MySqlCommand cmd = _Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE {attribute.ColumnName}={articleNumber} AND {attribute2.ColumnName}={articleIndex}";

            // Only the first matching row is returned, or null when no row matches.
            return Parse(cmd).FirstOrDefault();
        }
    }
}
