/*
 * Finds the feature set that applies to a firmware article at a given version. All rows for the
 * article number are loaded. The one with the highest stored Version not above the packed
 * requested version is returned, or null if none qualifies.
 */
using Zalretec.KMM.MotorDB.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

using MySql.Data.MySqlClient;

namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlFwFeaturesRepository : MySqlRepository<FwFeaturesEntity>
    {
        public override string TableName { get { return "FwFeatures"; } }

        public MySqlFwFeaturesRepository(MySqlConnection connection) : base(connection) { }

        public FwFeaturesEntity Get(int firmwareArticleNumber, Version version)
        {
            // Packs the version into 16 bits: Major shifted left four bits plus Minor form the
            // high byte, and Build forms the low byte. For 1.2.3 this gives 0x12, then 0x1203.
            ushort versions = (byte)version.Major;
            versions = (ushort)((byte)(versions << 4) + (byte)version.Minor);
            versions = (ushort)((ushort)(versions << 8) + (byte)version.Build);

            ColumnAttribute attribute = (ColumnAttribute)typeof(FwFeaturesEntity).GetProperty("ArticleNumber").GetCustomAttribute(typeof(ColumnAttribute));
            MySqlCommand cmd = _Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE {attribute.ColumnName}={firmwareArticleNumber};";

            IEnumerable<FwFeaturesEntity> elements = Parse(cmd);

            FwFeaturesEntity returnElement = null;
            foreach (FwFeaturesEntity element in elements)
            {
                if (element.Version <= versions)
                {
                    // The strict comparison keeps the first of several rows with equal Version.
                    if (returnElement == null || returnElement.Version < element.Version)
                    {
                        returnElement = element;
                    }
                }
            }

            return returnElement;
        }


    }
}
