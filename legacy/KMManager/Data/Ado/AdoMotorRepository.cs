/*
 * Reads MotorTemplate records from the Schrittmotoren table of the local database, mapping each
 * row through Parse. Lookups by id, and by article number with index, query locally first. On a
 * miss, they have the base class copy the matching row from the source database file and then
 * query again. Cells are read through the base Get*Save helpers, so null or wrongly typed cells
 * become 0 or null rather than throwing.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.Model.Contracts;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;

namespace Zalretec.KMManager.Data.Ado
{
    public class AdoMotorRepository : AdoRepository<MotorTemplate>, IMotorRepository
    {
        protected override string TableName => "Schrittmotoren";
        protected override string IdColumnName => "fIdxStepMotor";

        public AdoMotorRepository(OleDbConnection con) : base(con) { }

        /// <summary>
        /// Executes cmd on the shared connection, resolves every column ordinal once, then builds
        /// one MotorTemplate per row. Each numeric property falls back to 0 when its cell is null
        /// or not of the expected type. The connection is closed afterwards whatever its state
        /// before the call.
        /// </summary>
        private IEnumerable<MotorTemplate> Parse(OleDbCommand cmd)
        {
            var motors = new List<MotorTemplate>();
            Open();

            using (var reader = cmd.ExecuteReader())
            {
                int IdOrdinal = reader.GetOrdinal(IdColumnName);
                int ArtNumOrdinal = reader.GetOrdinal(ArticleNumberColumnName);
                int AIdxOrdinal = reader.GetOrdinal(ArticleIndexColumnName);
                int DescOrdinal = reader.GetOrdinal("fBezeichnung");
                int HoldingTorqOrdinal = reader.GetOrdinal("fHoldingTorq");
                int StepSizeOrdinal = reader.GetOrdinal("fStepSize");
                // This column is read with GetInt16, so any other storage type turns
                // RatedCurrentMa into 0.
                int RatedCurrentMaOrdinal = reader.GetOrdinal("fRatedCurrmA_i16");
                int InductanceMhOrdinal = reader.GetOrdinal("fIndmH");
                int RestistanceOhmOrdinal = reader.GetOrdinal("fResOhm");
                int MotorConstantOrdinal = reader.GetOrdinal("fMotorKe");
                int GearRatioOrdinal = reader.GetOrdinal("fMotorGearFactor");

                while (reader.Read())
                {
                    var motor = new MotorTemplate()
                    {
                        Id = (uint)reader.GetInt32(IdOrdinal),
                        ArticleNumber = GetInt32Save(reader, ArtNumOrdinal) ?? 0,
                        ArticleIndex = GetByteSave(reader, AIdxOrdinal) ?? 0,
                        ArticleDesignation = GetStringSave(reader, DescOrdinal),
                        HoldingTorqueNm = GetFloatSave(reader, HoldingTorqOrdinal) ?? 0,
                        StepSizeGrade = GetFloatSave(reader, StepSizeOrdinal) ?? 0,
                        RatedCurrentMa = GetInt16Save(reader, RatedCurrentMaOrdinal) ?? 0,
                        InductanceMh = GetFloatSave(reader, InductanceMhOrdinal) ?? 0,
                        RestistanceOhm = GetFloatSave(reader, RestistanceOhmOrdinal) ?? 0,
                        MotorConstant = GetFloatSave(reader, MotorConstantOrdinal) ?? 0,
                        GearRatio = GetFloatSave(reader, GearRatioOrdinal) ?? 0
                    };
                    motors.Add(motor);
                };
                reader.Close();
            }

            Close();
            return motors;
        }

        public override IEnumerable<MotorTemplate> GetAll()
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = "SELECT * FROM " + TableName;

            return Parse(cmd);
        }

        /// <summary>
        /// Queries locally first. On a miss it copies the row with this id from the source database
        /// and reruns the query, returning null if the row is still absent.
        /// </summary>
        public override MotorTemplate GetById(int id)
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE {IdColumnName}={id}";

            var entries = Parse(cmd);
            if (entries.Count() > 0)
                return entries.First();

            RemoteSearchById(id);
            return Parse(cmd).FirstOrDefault();
        }

        /// <summary>
        /// An empty first result makes the same local query run a second time; no remote copy is
        /// attempted for this overload.
        /// </summary>
        public override IEnumerable<MotorTemplate> GetByArticleNumber(int articleNumber)
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE {ArticleNumberColumnName}={articleNumber}";

            var entries = Parse(cmd);
            return entries.Count() > 0 ? entries : Parse(cmd);
        }

        /// <summary>
        /// Uses the same local-then-remote pattern as GetById, keyed on article number and index.
        /// </summary>
        public override MotorTemplate GetByArticleNumber(int articleNumber, byte index)
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE {ArticleNumberColumnName}={articleNumber} AND {ArticleIndexColumnName}={index}";

            var entries = Parse(cmd);
            if (entries.Count() > 0)
                return entries.First();

            RemoteSearchByArticleNumber(articleNumber, index);
            return Parse(cmd).FirstOrDefault();
        }
    }
}
