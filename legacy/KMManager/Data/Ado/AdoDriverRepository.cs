/*
 * Reads controller templates from the Steuerungen table of the local OLE DB database, and
 * per-article firmware data from FirmwareFeatureTable, filling gaps by copying rows from a
 * separately loaded source database file. All row reading goes through ParseEntries, which calls
 * GetBootloader and GetIO for each controller row; these run nested queries on the same shared
 * Connection while ParseEntries holds it open. The three firmware lookups (features, linker
 * script, user size) follow one pattern. Each packs the System.Version into a ushort and tries an
 * exact-version query. If that finds nothing, it refreshes the article's rows from the source and
 * widens the query to every version, and a parser keeps the row with the highest version not above
 * the requested one.
 */
using Zalretec.KMManager.Logging;
using Zalretec.KMManager.Model;
using Zalretec.KMManager.Model.Contracts;
using Zalretec.Loader;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;

using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace Zalretec.KMManager.Data.Ado
{
    public class AdoDriverRepository : AdoRepository<DriverTemplate>, IDriverRepository
    {
        /// <summary>
        /// Position of the firmware version column in FirmwareFeatureTable rows. The three
        /// version-fitting readers take it by position rather than by name, so that table must keep
        /// the version as its second column.
        /// </summary>
        const int _DB_FW_VERSION_ORDINAL = 1;


        /// <summary>
        /// Table and key column used by the base class for DeleteAll and the remote copy queries,
        /// and by the queries built in this class.
        /// </summary>
        protected override string TableName => "Steuerungen";
        protected override string IdColumnName => "fIdxController";

        public AdoDriverRepository(OleDbConnection con) : base(con) { }

        /// <summary>
        /// Collects every run of consecutive decimal digits in str as an integer, in order of
        /// appearance. Each character is tested on its own with int.TryParse, so signs, points and
        /// letters split runs: "0-10V" gives [0, 10] and "4.20mA" gives [4, 20]. The final run is
        /// added after the loop because no non-digit follows it. A string with no digits yields an
        /// empty list.
        /// </summary>
        private static List<int> ExtractIntegers(string str)
        {
            string tmp = string.Copy(str);
            string numString = string.Empty;
            List<int> list = new List<int>();
            while (tmp.Length > 0)
            {
                if (int.TryParse(tmp.Substring(0, 1), out var _))
                {
                    numString += tmp[0];
                }
                else if (!string.IsNullOrEmpty(numString))
                {
                    list.Add(int.Parse(numString));
                    numString = string.Empty;
                }
                tmp = tmp.Substring(1);
            }
            if (!string.IsNullOrEmpty(numString))
                list.Add(int.Parse(numString));
            return list;
        }

        /// <summary>
        /// Executes cmd and maps each row to a DriverTemplate. Column ordinals are resolved once
        /// before the row loop. Article fields that are null or of another type fall back to 0 or
        /// null through the base Get*Save helpers.
        /// </summary>
        private IEnumerable<DriverTemplate> ParseEntries(OleDbCommand cmd)
        {
            List<DriverTemplate> drivers = new List<DriverTemplate>();

            Open();
            using (var reader = cmd.ExecuteReader())
            {
                int IdOrdinal = reader.GetOrdinal(IdColumnName);
                int ArtNumOrdinal = reader.GetOrdinal("fArtNumber");
                int AIdxOrdinal = reader.GetOrdinal("fAIdx");
                int DescOrdinal = reader.GetOrdinal("fBezeichnung");
                int GCCOrdinal = reader.GetOrdinal("fGCC_uC");
                int BootLOrdinal = reader.GetOrdinal("fBootLoaderIdx");
                // The eight IO slot columns are read in this order, which becomes the order of the
                // IOs list.
                int[] IOOrdinals = {
                    reader.GetOrdinal("fIO_01"),
                    reader.GetOrdinal("fIO_02"),
                    reader.GetOrdinal("fIO_03"),
                    reader.GetOrdinal("fIO_04"),
                    reader.GetOrdinal("fIO_05"),
                    reader.GetOrdinal("fIO_06"),
                    reader.GetOrdinal("fIO_07"),
                    reader.GetOrdinal("fIO_08")
                    };

                while (reader.Read())
                {
                    // The bootloader index is read as a short and widened to int?, so a null or
                    // unreadable cell passes null and GetBootloader returns null without querying.
                    DriverTemplate driver = new DriverTemplate
                    {
                        Id = (uint)reader.GetInt32(IdOrdinal),
                        ArticleNumber = GetInt32Save(reader, ArtNumOrdinal) ?? 0,
                        ArticleIndex = GetByteSave(reader, AIdxOrdinal) ?? 0,
                        ArticleDesignation = GetStringSave(reader, DescOrdinal),
                        Processor = GetStringSave(reader, GCCOrdinal),
                        Bootloader = GetBootloader(GetInt16Save(reader, BootLOrdinal) is short sh ? (int?)sh : null),
                        IOs = new List<IO>()
                    };

                    // Slots are filled in order and reading stops at the first null or "None"
                    // slot, so a row with slots 1, 2 and 4 set keeps only the first two IOs.
                    for (int i = 0; i < IOOrdinals.Length; i++)
                    {
                        var ioIndex = GetInt16Save(reader, IOOrdinals[i]) is short tmp ? (int?)tmp : null;
                        // GetIO opens its own reader on Connection while this reader is still
                        // open, relying on the Open call above.
                        IO io = GetIO(ioIndex);
                        if (io is null)
                            break;
                        driver.IOs.Add(io);
                    }

                    drivers.Add(driver);
                };
                reader.Close();
            }
            // The base Close closes the connection whatever state it was in before this method
            // ran.
            Close();

            return drivers;
        }

        /// <summary>
        /// Replaces every local FirmwareFeatureTable row for articleNumber with that article's rows
        /// from the source database file, and does nothing when FileLoader.LoadFile does not return
        /// Status.Ok. Local rows are deleted first so the copy does not add a second set beside
        /// them. The copy runs on a separate connection to the source file, using Jet's INSERT INTO
        /// ... IN form to write into the local file at DataBasePath.
        /// </summary>
        private void RemoteSearchFeatureByArticleNumber(int articleNumber)
        {
            if (FileLoader.LoadFile(AdoUnitOfWork.SourceDataBasePath, Properties.Settings.Default.KannMOTION_DB_Source_DonwloadUrl, false) != Status.Ok)
                return;

            var deleteCmd = Connection.CreateCommand();
            deleteCmd.CommandText = $"DELETE FROM FirmwareFeatureTable WHERE fFwArtNumber={articleNumber};";

            Open();
            deleteCmd.ExecuteNonQuery();
            Close();

            // The Jet OLE DB connection string points at the source file by replacing the $PATH$
            // placeholder with SourceDataBasePath.
            var source_con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=$PATH$;Mode=ReadWrite;Persist Security Info=False;Jet OLEDB:System database=\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False;".Replace("$PATH$", AdoUnitOfWork.SourceDataBasePath));

            var cmd = source_con.CreateCommand();
            cmd.CommandText = $"INSERT INTO FirmwareFeatureTable IN \"{AdoUnitOfWork.DataBasePath}\" SELECT * FROM FirmwareFeatureTable WHERE fFwArtNumber={articleNumber};";
            source_con.Open();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // On a failed copy the user is shown the exception message, and the local database
                // file is deleted only when IsInternetAvailable reports true. The source file is
                // still deleted below.
                MessageBox.Show("Problem with existing local DB. Please restart KannMOTION Manager.\nPlease make sure internet connection is available.\n\nException:\n" + ex.Message, "Problem with DB occured", MessageBoxButton.OK, MessageBoxImage.Error);
                if (AdoUnitOfWork.IsInternetAvailable())
                    System.IO.File.Delete(AdoUnitOfWork.DataBasePath);
            }
            source_con.Close();
            // The source file is removed after every attempted copy, so each remote search has to
            // load it again.
            System.IO.File.Delete(AdoUnitOfWork.SourceDataBasePath);
        }
        /// <summary>
        /// Linker scripts and user sizes come from the same FirmwareFeatureTable rows, so both
        /// refreshes copy the whole article through the feature refresh.
        /// </summary>
        private void RemoteSearchLinkerScriptByArticleNumber(int articleNumber)
        {
            RemoteSearchFeatureByArticleNumber(articleNumber);
        }
        private void RemoteSearchUserSizeKBByArticleNumber(int articleNumber)
        {
            RemoteSearchFeatureByArticleNumber(articleNumber);
        }

        /// <summary>
        /// Returns the features enabled in the best-fitting row of cmd's result. It first maps
        /// UserFeature values to column ordinals by scanning column names. It then picks the row
        /// with the highest version not above firmwareVersion and adds each mapped feature whose
        /// column is true there. With no fitting row the list is empty.
        /// </summary>
        private List<UserFeature> ParseFeatures(OleDbCommand cmd, ushort firmwareVersion)
        {
            List<UserFeature> userFeatures = new List<UserFeature>();
            Open();

            using (var reader = cmd.ExecuteReader())
            {
                Dictionary<UserFeature, int> features = new Dictionary<UserFeature, int>();

                int idx = 0;
                // GetName throws once idx passes the last column, which ends the scan. Any other
                // exception in the body, including Add on a feature already mapped by an earlier
                // column, ends it as well.
                while (true)
                {
                    try
                    {
                        string name = reader.GetName(idx);
                        int ordinal = reader.GetOrdinal(name);
                        // Strips a case-insensitive "fFe" prefix, then an optional "_", then a
                        // case-insensitive "user", so a column named "fFe_UserFoo" is matched as
                        // "Foo". Columns without the prefix are tried as written.
                        if (name.ToLower().StartsWith("fFe".ToLower()))
                        {
                            name = name.Substring("fFe".Length);
                            name = name.StartsWith("_") ? name.Substring("_".Length) : name;
                            name = name.ToLower().StartsWith("user") ? name.Substring("user".Length) : name;
                        }
                        // Names are matched case-insensitively both as they are and with a leading
                        // underscore, which reaches enum members that need one, such as names
                        // starting with a digit.
                        if (Enum.TryParse(name, true, out UserFeature feature))
                        {
                            features.Add(feature, ordinal);
                        }
                        UserFeature prefixedFeature;
                        if (Enum.TryParse("_" + name, true, out prefixedFeature))
                        {
                            features.Add(prefixedFeature, ordinal);
                        }
                    }
                    catch
                    {
                        break;
                    }
                    idx++;
                }

                // Keeps the row with the highest version that is at most firmwareVersion, whatever
                // the row order. For example, rows 0x1200, 0x1400 and 0x1305 with a request of
                // 0x1310 select 0x1305. The list is cleared and refilled each time a better row
                // appears. A row with version 0 is never chosen because the start value is 0.
                int firmwareOfPrevQuery = 0;
                while (reader.Read())
                {
                    int compatibleVersion = reader.GetInt32(_DB_FW_VERSION_ORDINAL);
                    if (firmwareOfPrevQuery < compatibleVersion && compatibleVersion <= firmwareVersion)
                    {
                        firmwareOfPrevQuery = compatibleVersion;
                        userFeatures.Clear();
                        foreach (var kvp in features)
                        {
                            if (reader.GetBoolean(kvp.Value))
                                userFeatures.Add(kvp.Key);
                        }
                    }
                }
                reader.Close();
            }
            Close();
            return userFeatures;
        }
        /// <summary>
        /// Uses the same version fitting as ParseFeatures and returns fGCC_LinkerScript of the
        /// chosen row. A null or non-string cell, or no fitting row, gives an empty string.
        /// </summary>
        private string GetFittingLinkerScript(OleDbCommand cmd, ushort firmwareVersion)
        {
            Open();
            var lScript = "";
            using (var reader = cmd.ExecuteReader())
            {
                int firmwareOfPrevQuery = 0;
                while (reader.Read())
                {
                    int compatibleVersion = reader.GetInt32(_DB_FW_VERSION_ORDINAL);
                    if (firmwareOfPrevQuery < compatibleVersion && compatibleVersion <= firmwareVersion)
                    {
                        firmwareOfPrevQuery = compatibleVersion;
                        int idx = reader.GetOrdinal("fGCC_LinkerScript");
                        try
                        {
                            lScript = reader.GetString(idx);
                        }
                        catch (Exception)
                        {
                            lScript = "";
                        }
                    }
                }
                reader.Close();
            }
            Close();
            return lScript;
        }
        /// <summary>
        /// Uses the same version fitting and returns UserSizeKB of the chosen row. An unreadable
        /// cell is logged and gives 0, and so does having no fitting row.
        /// </summary>
        private int GetFittingUserSize(OleDbCommand cmd, ushort firmwareVersion)
        {
            Open();
            int userSize = 0;
            using (var reader = cmd.ExecuteReader())
            {
                int firmwareOfPrevQuery = 0;
                while (reader.Read())
                {
                    int compatibleVersion = reader.GetInt32(_DB_FW_VERSION_ORDINAL);
                    if (firmwareOfPrevQuery < compatibleVersion && compatibleVersion <= firmwareVersion)
                    {
                        firmwareOfPrevQuery = compatibleVersion;
                        int idx = reader.GetOrdinal("UserSizeKB");
                        try
                        {
                            userSize = reader.GetInt32(idx);
                        }
                        catch (Exception ex)
                        {
                            userSize = 0;
                            Logger.Error("Could not get UserSizeKB from DB.", ex);
                        }
                    }
                }
                reader.Close();
            }
            Close();
            return userSize;
        }

        /// <summary>
        /// Builds an IO from the fTypeDescr text of the IOTypes row with fTypeIdx = id. It returns
        /// null for a null id or a "None" description, which ParseEntries treats as the end of the
        /// IO list. It never calls Open, so it must run while ParseEntries holds the connection
        /// open.
        /// </summary>
        private IO GetIO(int? id)
        {
            if (id is null)
                return null;

            IO io;
            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM IOTypes WHERE fTypeIdx={id};";
            using (var reader = cmd.ExecuteReader())
            {
                reader.Read();
                int descOrd = reader.GetOrdinal("fTypeDescr");

                string descIO = reader.GetString(descOrd);
                if (descIO == "None")
                    return null;

                // In or Out
                if (descIO.StartsWith("In"))
                {
                    // Text starting with "In" gives an input, flagged filterable when it contains
                    // "filterbar"; any other text gives an output.
                    io = new IOInput
                    {
                        IsFilterable = descIO.Contains("filterbar")
                    };
                }
                else
                {
                    io = new IOOutput();
                }
                // Analog or Digital
                if (descIO.Contains("analog"))
                    io.Type = IOType.Analog;
                // Digital is OR-ed in, so text containing both words carries both flags. Text with
                // neither word leaves Type at the IO's default.
                if (descIO.Contains("digital"))
                    io.Type |= IOType.Digital;

                // Edges come from the numbers in the text. A single number is the upper edge with
                // 0 below it, so "24V" gives 0..24. Several numbers give their minimum and
                // maximum, so "2-10V" gives 2..10.
                var digits = ExtractIntegers(descIO);
                io.LowerEdge = digits.Count == 1 ? 0 : digits.Min();
                io.HigherEdge = digits.Max();
                io.ConversionFactor = reader.GetFloat(reader.GetOrdinal("fConvFactor"));
                // A null unit cell defaults the unit to "E".
                if (!reader.IsDBNull(reader.GetOrdinal("fResultUnit")))
                    io.Unit = reader.GetString(reader.GetOrdinal("fResultUnit"));
                else
                    io.Unit = "E";
            }

            return io;
        }

        /// <summary>
        /// Returns fExeFile of the Bootloader row with fBootIdx = id, or null when id is null. When
        /// the cell is null or no row matches, GetString throws and the result is an empty string.
        /// Like GetIO, it relies on the connection opened by ParseEntries.
        /// </summary>
        private string GetBootloader(int? id)
        {
            if (id is null)
                return null;

            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM Bootloader WHERE fBootIdx={id};";

            var fileName = string.Empty;
            using (var reader = cmd.ExecuteReader())
            {
                reader.Read();
                int filenameOrd = reader.GetOrdinal("fExeFile");
                try
                {
                    fileName = reader.GetString(filenameOrd);
                }
                catch (Exception)
                {
                    fileName = "";
                }
            }
            return fileName;
        }

        public override IEnumerable<DriverTemplate> GetAll()
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName};";

            return ParseEntries(cmd);
        }

        /// <summary>
        /// Looks in the local table first. On a miss it copies the row with this id from the source
        /// database and reruns the same query, returning null if the row is still absent.
        /// </summary>
        public override DriverTemplate GetById(int id)
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE {IdColumnName}={id};";

            var entries = ParseEntries(cmd);
            if (entries.Count() > 0)
                return entries.First();

            RemoteSearchById(id);
            return ParseEntries(cmd).FirstOrDefault();
        }

        /// <summary>
        /// Only the local table is searched; unlike the overload with an index, no remote copy is
        /// attempted.
        /// </summary>
        public override IEnumerable<DriverTemplate> GetByArticleNumber(int articleNumber)
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE {ArticleNumberColumnName}={articleNumber};";

            return ParseEntries(cmd);
        }

        /// <summary>
        /// Uses the same local-then-remote pattern as GetById, keyed on article number and index.
        /// </summary>
        public override DriverTemplate GetByArticleNumber(int articleNumber, byte index)
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE {ArticleNumberColumnName}={articleNumber} AND {ArticleIndexColumnName}={index};";

            var result = ParseEntries(cmd).ToList();
            if (result.Count > 0)
                return result.First();

            RemoteSearchByArticleNumber(articleNumber, index);
            return ParseEntries(cmd).FirstOrDefault();
        }

        /// <summary>
        /// Returns the features enabled for an article. It uses the exact firmware version row when
        /// one exists, and otherwise the closest lower version after refreshing the article from
        /// the source.
        /// </summary>
        public List<UserFeature> GetFeatures(int articleNumber, System.Version firmwareVersion)
        {
            // Packs the version into 16 bits: the low four bits of Major and Minor form the top
            // two nibbles and the low byte of Build sits below, so 1.3.5 becomes 0x1305. A version
            // without a Build part has Build -1, which the byte cast turns into 255 in the default
            // unchecked context, giving 0x13FF for 1.3.
            var fwVersion = (ushort)(((firmwareVersion.Major & 0xF) << 12) + ((firmwareVersion.Minor & 0xF) << 8) + (byte)firmwareVersion.Build);
            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM FirmwareFeatureTable WHERE fFwArtNumber={articleNumber} AND fFwVersion={fwVersion};";

            Open();
            using (var reader = cmd.ExecuteReader())
            {
                // With no exact-version row, the article is refreshed and the query widened to all
                // its versions, leaving ParseFeatures to choose the best fit. Otherwise the exact
                // query is reused.
                if (!reader.HasRows)
                {
                    RemoteSearchFeatureByArticleNumber(articleNumber);
                    cmd.CommandText = $"SELECT * FROM FirmwareFeatureTable WHERE fFwArtNumber={articleNumber};";
                }
            };
            Close();

            return ParseFeatures(cmd, fwVersion);
        }

        /// <summary>
        /// Uses the same lookup and fallback as GetFeatures, returning the linker script text.
        /// </summary>
        public string GetLinkerScript(int articleNumber, System.Version firmwareVersion)
        {
            var fwVersion = (ushort)(((firmwareVersion.Major & 0xF) << 12) + ((firmwareVersion.Minor & 0xF) << 8) + (byte)firmwareVersion.Build);
            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM FirmwareFeatureTable WHERE fFwArtNumber={articleNumber} AND fFwVersion={fwVersion};";

            Open();
            using (var reader = cmd.ExecuteReader())
            {
                if (!reader.HasRows)
                {
                    RemoteSearchLinkerScriptByArticleNumber(articleNumber);
                    cmd.CommandText = $"SELECT * FROM FirmwareFeatureTable WHERE fFwArtNumber={articleNumber};";
                }
            };
            Close();

            return GetFittingLinkerScript(cmd, fwVersion);
        }

        /// <summary>
        /// Uses the same lookup and fallback as GetFeatures. Any failure while reading or
        /// converting the size gives 0.
        /// </summary>
        public UserSize GetUserSize(int articleNumber, System.Version firmwareVersion)
        {
            var fwVersion = (ushort)(((firmwareVersion.Major & 0xF) << 12) + ((firmwareVersion.Minor & 0xF) << 8) + (byte)firmwareVersion.Build);
            var cmd = Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM FirmwareFeatureTable WHERE fFwArtNumber={articleNumber} AND fFwVersion={fwVersion};";

            UserSize size = 0;

            Open();
            using (var reader = cmd.ExecuteReader())
            {
                if (!reader.HasRows)
                {
                    RemoteSearchUserSizeKBByArticleNumber(articleNumber);
                    cmd.CommandText = $"SELECT * FROM FirmwareFeatureTable WHERE fFwArtNumber={articleNumber};";
                }
            };
            Close();
            try
            {
                size = (UserSize)GetFittingUserSize(cmd, fwVersion);
            }
            catch (Exception)
            {
                size = 0;
            }
            return size;
        }

        /// <summary>
        /// Clears the Steuerungen table through the base method and then all of
        /// FirmwareFeatureTable. Because this hides rather than overrides the base method, a call
        /// through an AdoRepository&lt;DriverTemplate&gt; reference runs only the base version.
        /// </summary>
        public new void DeleteAll()
        {
            base.DeleteAll();

            var cmd = Connection.CreateCommand();
            cmd.CommandText = "DELETE FROM FirmwareFeatureTable;";

            Open();
            cmd.ExecuteNonQuery();
            Close();
        }
    }
}
