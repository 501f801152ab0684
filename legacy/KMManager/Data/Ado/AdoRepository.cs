/*
 * Supplies shared plumbing for OLE DB repositories over one injected connection: opening and
 * closing it, tolerant typed column readers, and copying missing rows from a source database file.
 * Subclasses provide the table and key column names plus the query methods, and the remote copy
 * helpers and DeleteAll build their SQL from those names. Open only opens a closed connection,
 * while Close always closes it. A helper that calls Close inside another method's Open…Close span
 * therefore closes the connection for that method too. The connection is opened and closed here
 * but never disposed.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.Model.Contracts;
using Zalretec.Loader;
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace Zalretec.KMManager.Data.Ado
{
    public abstract class AdoRepository<T> : IRepository<T> where T : Entity
    {
        protected abstract string TableName { get; }
        protected abstract string IdColumnName { get; }

        public abstract IEnumerable<T> GetAll();
        public abstract T GetById(int id);
        public abstract IEnumerable<T> GetByArticleNumber(int articleNumber);
        public abstract T GetByArticleNumber(int articleNumber, byte index);

        /// <summary>
        /// Shared by every query of this repository and set once in the constructor.
        /// </summary>
        protected OleDbConnection Connection { get; }

        protected string ArticleNumberColumnName => "fArtNumber";
        protected string ArticleIndexColumnName => "fAIdx";

        public AdoRepository(OleDbConnection con)
        {
            Connection = con;
        }

        /// <summary>
        /// Only a Closed state triggers Open, so the call does nothing on a connection in any other
        /// state.
        /// </summary>
        protected void Open()
        {
            if (Connection.State == System.Data.ConnectionState.Closed)
                Connection.Open();
        }
        protected void Close()
        {
            Connection.Close();
        }

        /// <summary>
        /// Any exception from the typed read turns into null, for example a DBNull cell or a column
        /// stored as another type. Callers then pick a default with ??.
        /// </summary>
        protected bool? GetBoolSave(OleDbDataReader reader, int index)
        {
            try
            {
                return reader.GetBoolean(index);
            }
            catch (Exception)
            {
                return null;
            }
        }
        protected byte? GetByteSave(OleDbDataReader reader, int index)
        {
            try
            {
                return reader.GetByte(index);
            }
            catch (Exception)
            {
                return null;
            }
        }
        protected short? GetInt16Save(OleDbDataReader reader, int index)
        {
            try
            {
                return reader.GetInt16(index);
            }
            catch (Exception)
            {
                return null;
            }
        }
        protected int? GetInt32Save(OleDbDataReader reader, int index)
        {
            try
            {
                return reader.GetInt32(index);
            }
            catch (Exception)
            {
                return null;
            }
        }
        protected float? GetFloatSave(OleDbDataReader reader, int index)
        {
            try
            {
                return reader.GetFloat(index);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// For text, null covers both a DBNull cell and a column that is not a string.
        /// </summary>
        protected string GetStringSave(OleDbDataReader reader, int index)
        {
            try
            {
                return reader.GetString(index);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the row with this id from the source database file into the same table of the
        /// local file at DataBasePath. It uses Jet's INSERT INTO ... IN form on a separate
        /// connection to the source, and does nothing when FileLoader.LoadFile does not return
        /// Status.Ok. Rows are appended without deleting local ones, and the subclasses call this
        /// only after a local miss. The source file is deleted afterwards, so each call loads it
        /// again.
        /// </summary>
        protected void RemoteSearchById(int id)
        {
            if (FileLoader.LoadFile(AdoUnitOfWork.SourceDataBasePath, Properties.Settings.Default.KannMOTION_DB_Source_DonwloadUrl, false) != Status.Ok)
                return;

            var source_con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=$PATH$;Mode=ReadWrite;Persist Security Info=False;Jet OLEDB:System database=\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False;".Replace("$PATH$", AdoUnitOfWork.SourceDataBasePath));
            var cmd = source_con.CreateCommand();
            cmd.CommandText = $"INSERT INTO {TableName} IN \"{AdoUnitOfWork.DataBasePath}\" SELECT * FROM {TableName} WHERE {IdColumnName}={id}";

            source_con.Open();
            cmd.ExecuteNonQuery();
            source_con.Close();

            System.IO.File.Delete(AdoUnitOfWork.SourceDataBasePath);
        }
        /// <summary>
        /// Performs the same copy as RemoteSearchById, selecting rows by article number and index
        /// instead of id.
        /// </summary>
        protected void RemoteSearchByArticleNumber(int articleNumber, byte index)
        {
            if (FileLoader.LoadFile(AdoUnitOfWork.SourceDataBasePath, Properties.Settings.Default.KannMOTION_DB_Source_DonwloadUrl, false) != Status.Ok)
                return;

            var source_con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=$PATH$;Mode=ReadWrite;Persist Security Info=False;Jet OLEDB:System database=\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False;".Replace("$PATH$", AdoUnitOfWork.SourceDataBasePath));
            var cmd = source_con.CreateCommand();
            cmd.CommandText = $"INSERT INTO {TableName} IN \"{AdoUnitOfWork.DataBasePath}\" SELECT * FROM {TableName} WHERE {ArticleNumberColumnName}={articleNumber} AND {ArticleIndexColumnName}={index}";

            source_con.Open();
            cmd.ExecuteNonQuery();
            source_con.Close();

            System.IO.File.Delete(AdoUnitOfWork.SourceDataBasePath);
        }

        /// <summary>
        /// Removes every row of TableName from the local database and closes the connection
        /// afterwards.
        /// </summary>
        public void DeleteAll()
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = "DELETE FROM " + TableName;

            Open();
            cmd.ExecuteNonQuery();
            Close();
        }
    }
}
