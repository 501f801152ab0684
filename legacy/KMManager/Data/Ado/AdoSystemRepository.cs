/*
 * Reads system templates from one database table through the connection supplied by the base
 * repository. Every query method builds a SELECT string and hands the command to Parse, which runs
 * it and maps each row into a new template object. The two single-result lookups fall back to a
 * remote search when the local table has no match. They then run the identical command once more
 * and return whatever that second read finds.
 */
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using Zalretec.KMManager.Model;
using Zalretec.KMManager.Model.Contracts;

namespace Zalretec.KMManager.Data.Ado
{
    /// <summary>
    /// Provides methods for viewing and manipulating <see cref="KMSystemTemplate"/> objects.
    /// </summary>
    public class AdoSystemRepository : AdoRepository<KMSystemTemplate>, ISystemRepository
    {
        /// <summary>
        /// Table and key column used in every query text below and in the ordinal lookup inside
        /// Parse.
        /// </summary>
        protected override string TableName
        {
            get { return "Systeme"; }
        }

        protected override string IdColumnName
        {
            get { return "fIdxSystems"; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdoSystemRepository"/> class.
        /// </summary>
        /// <param name="con">The connection to use.</param>
        public AdoSystemRepository(OleDbConnection con) : base(con)
        {
        }

        /// <summary>
        /// Materializes all rows into a list before returning, so callers can count and enumerate
        /// the result repeatedly without the command running again; the reader is bracketed between
        /// the base class's Open and Close calls.
        /// </summary>
        private IEnumerable<KMSystemTemplate> Parse(OleDbCommand cmd)
        {
            List<KMSystemTemplate> systems = new List<KMSystemTemplate>();

            Open();
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                // Ordinals are resolved once per command rather than per row; a missing column
                // name makes GetOrdinal throw before any row is read.
                int colId = reader.GetOrdinal(IdColumnName);

                int colArtNo = reader.GetOrdinal(ArticleNumberColumnName);
                int colArtInd = reader.GetOrdinal(ArticleIndexColumnName);
                int colSysNo = reader.GetOrdinal("fBezeichnung");
                int colMotorId = reader.GetOrdinal("fIdxStpMotor");
                int colDriverId = reader.GetOrdinal("fIdxController");

                while (reader.Read())
                {
                    KMSystemTemplate sys = new KMSystemTemplate();

                    sys.Id = (uint)reader.GetInt32(colId);
                    // Article number and index fall back to zero when the helper yields no value,
                    // whereas the motor and driver ids below keep the null, so an absent link
                    // stays distinguishable.
                    sys.ArticleNumber = GetInt32Save(reader, colArtNo).GetValueOrDefault();
                    sys.ArticleIndex = GetByteSave(reader, colArtInd).GetValueOrDefault();
                    sys.ArticleDesignation = GetStringSave(reader, colSysNo);
                    sys.MotorId = GetInt32Save(reader, colMotorId);
                    sys.DriverId = GetInt32Save(reader, colDriverId);

                    systems.Add(sys);
                }
                reader.Close();
            }
            Close();

            return systems;
        }

        public override IEnumerable<KMSystemTemplate> GetAll()
        {
            OleDbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = "SELECT * FROM " + TableName;

            return Parse(cmd);
        }

        public override KMSystemTemplate GetById(int id)
        {
            OleDbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1}={2}", TableName, IdColumnName, id);

            var query = Parse(cmd);
            // Count works on the list from Parse, so this does not query twice; an id with no
            // local row triggers one remote search and a second Parse, and if that also yields
            // nothing the default value is returned.
            if (query.Count() > 0) return query.First();
            else
            {
                this.RemoteSearchById(id);
                return Parse(cmd).FirstOrDefault();
            }
        }

        public override IEnumerable<KMSystemTemplate> GetByArticleNumber(int articleNumber)
        {
            OleDbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1}={2}", TableName, ArticleNumberColumnName, articleNumber);

            return Parse(cmd);
        }

        public override KMSystemTemplate GetByArticleNumber(int articleNumber, byte index)
        {
            OleDbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1}={2} AND {3}={4}", TableName, ArticleNumberColumnName, articleNumber, ArticleIndexColumnName, index);

            var query = Parse(cmd);
            // Same two-step lookup as GetById, keyed by article number and index together.
            if (query.Count() > 0) return query.First();
            else
            {
                this.RemoteSearchByArticleNumber(articleNumber, index);
                return Parse(cmd).FirstOrDefault();
            }             
        }
    }
}
