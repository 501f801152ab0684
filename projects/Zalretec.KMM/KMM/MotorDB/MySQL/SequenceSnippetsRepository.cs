/*
 * Binds SequenceSnippetsEntity to the MySQL table named SequenceSnippets and leaves every query to
 * the generic MySqlRepository base.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Data.Common;

using MySql.Data.MySqlClient;


namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlSequenceSnippetsRepository : MySqlRepository<SequenceSnippetsEntity>
    {
        public override string TableName { get { return "SequenceSnippets"; } }

        public MySqlSequenceSnippetsRepository(MySqlConnection connection) : base(connection) { }
    }
}
