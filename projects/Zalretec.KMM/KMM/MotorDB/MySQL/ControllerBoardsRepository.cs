/*
 * Binds ControllerBoardsEntity to the ControllerBoards table and, through MySqlArticleRepository,
 * gains lookups by article number and article index.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Data.Common;

using MySql.Data.MySqlClient;

namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlControllerBoardsRepository : MySqlArticleRepository<ControllerBoardsEntity>
    {
        public override string TableName { get { return "ControllerBoards"; } }

        public MySqlControllerBoardsRepository(MySqlConnection connection) : base(connection) { }
    }
}
