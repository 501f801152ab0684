/*
 * Sets up the local database file and the single OleDb connection that all repositories handed out
 * here share. The constructor first probes connectivity and the configured download address; if
 * both answer, it deletes the local file so the loader has to fetch a fresh copy. The loader's
 * status decides whether the connection is dropped, the existing local file is kept, or a
 * downloaded file is moved into place, hidden and its three tables emptied. The source file is
 * deleted after the load attempt whether it succeeded or threw, and Dispose or DeleteLocalData
 * close the shared connection.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Net;
using Zalretec.KMManager.Model.Contracts;
using Zalretec.Loader;
using Zalretec.KMManager.Logging;
using Zalretec.KMManager.Data.Ado.Properties;
using Zalretec.KMManager.Model;

namespace Zalretec.KMManager.Data.Ado
{
    /// <summary>
    /// Provides access to a data storage.
    /// </summary>
    public class AdoUnitOfWork : IUnitOfWork
    {
        #region Fields

        /// <summary>
        /// Template for the connection string to MS-Access database.
        /// </summary>
        internal const string _CONNECTION_STRING_TEMPLATE =
            "Provider=Microsoft.Jet.OLEDB.4.0;" +
            "User ID=Admin;" +
            "Data Source=$PATH$;" +
            "Mode=ReadWrite;" +
            "Persist Security Info=False;" +
            "Jet OLEDB:System database=\"\";" +
            "Jet OLEDB:Registry Path=\"\";" +
            "Jet OLEDB:Database Password=\"\";" +
            "Jet OLEDB:Engine Type=5;" +
            "Jet OLEDB:Database Locking Mode=1;" +
            "Jet OLEDB:Global Partial Bulk Ops=2;" +
            "Jet OLEDB:Global Bulk Transactions=1;" +
            "Jet OLEDB:New Database Password=\"\";" +
            "Jet OLEDB:Create System Database=False;" +
            "Jet OLEDB:Encrypt Database=False;" +
            "Jet OLEDB:Don't Copy Locale on Compact=False;" +
            "Jet OLEDB:Compact Without Replica Repair=False;" +
            "Jet OLEDB:SFP=False;";

        /// <summary>
        /// Placeholder for path in the connection string.
        /// </summary>
        internal const string _PATH_PLACEHOLDER = "$PATH$";

        // connection to database
        private readonly OleDbConnection _Connection = new OleDbConnection(_CONNECTION_STRING_TEMPLATE.Replace(_PATH_PLACEHOLDER, DataBasePath));

        #endregion

        #region Properties

        /// <summary>
		/// Gets  the path to the MS-Access database.
		/// </summary>
		public static string DataBasePath
        {
            // Recomputed on each access from the per-user local application data folder; the
            // connection field is built from this value when the instance is created.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Adlos\KannMOTION\KannMOTION_DB_Local.mdb"; }
        }

        /// <summary>
		/// Gets  the source path of the MS-Access database.
		/// </summary>
		public static string SourceDataBasePath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Adlos\KannMOTION\KannMOTION_DB.mdb"; }
        }

        /// <see cref="IUnitOfWork.MotorRespository"/>
        public IMotorRepository MotorRespository
        {
            // Each access creates a new repository object, but all of them wrap the same
            // connection, which is null after a failed load.
            get { return new AdoMotorRepository(_Connection); }
        }
        /// <see cref="IUnitOfWork.DriverRepository"/>
        public IDriverRepository DriverRepository
        {
            get { return new AdoDriverRepository(_Connection); }
        }
        /// <see cref="IUnitOfWork.SystemRepository"/>
        public ISystemRepository SystemRepository
        {
            get { return new AdoSystemRepository(_Connection); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AdoUnitOfWork"/> class.
        /// </summary>
        public AdoUnitOfWork()
        {
            // Check internet connection and availability of database source url
            if (IsInternetAvailable() && IsFileOnUrlAvailable(Settings.Default.KannMOTION_DB_Source_DonwloadUrl))
            {
                // Delete loacl database,so that it will be reloaded anyway
                File.Delete(DataBasePath);
            }
            try
            {
                // The loader's result decides what happens next; any exception it or the steps
                // below throw is logged and swallowed, so the constructor still completes.
                Loader.Status response = FileLoader.LoadFile(DataBasePath, Settings.Default.KannMOTION_DB_Source_DonwloadUrl, false);

                switch (response)
                {
                    case Loader.Status.ERROR:
                        if (IsInternetAvailable())
                            Logger.Warn("Database is not available and could not be downloaded.");
                        else
                            Logger.Warn("Database could not be downloaded because there is no internet connection available.");
                        // Clearing the connection leaves repositories created afterwards with a
                        // null connection; Dispose and DeleteLocalData check for this.
                        _Connection = null;
                        break;
                    case Loader.Status.INTERNET_NOT_AVAILABLE:
                        if (IsInternetAvailable())
                            Logger.Warn("Database could not be downloaded, local available is used.");
                        else
                            Logger.Warn("Database could not be downloaded (no internet connection), local available is used.");
                        break;
                    default:
                        // Any other status is treated as a download to the source path, which is
                        // then moved over the local path.
                        File.Move(SourceDataBasePath, DataBasePath);

                        // make database file invisible
                        File.SetAttributes(DataBasePath, FileAttributes.Hidden);

                        // empty tables
                        this.SystemRepository.DeleteAll();
                        // Tables are emptied systems first, then drivers, then motors, each
                        // through a freshly created repository.
                        this.DriverRepository.DeleteAll();
                        this.MotorRespository.DeleteAll();

                        Logger.Info("Loading motorDB successful.");
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }

            //DELETE source database
            File.Delete(SourceDataBasePath);
        }

        #endregion

        /// <see cref="IUnitOfWork.DeleteLocalData()"/>
        public void DeleteLocalData()
        {
            // close connection before deleting database !!
            if (_Connection != null)
                _Connection.Close();
            // File.Delete does not fail when the file is already gone, so calling this twice does
            // not throw.
            File.Delete(DataBasePath);
        }

        #region Dispose

        /// <see cref="IUnitOfWork.Dispose()"/>
        public void Dispose()
        {
            if (this._Connection != null)
                this._Connection.Close();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Opens a stream to a fixed address and closes it unread; any exception, not just network
        /// errors, counts as no connectivity.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            try
            {
                using (WebClient client = new WebClient())
                using (Stream stream = client.OpenRead("http://google.com/generate_204"))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a HEAD request so only headers are fetched; GetResponse throws WebException for
        /// error status codes as well as for network failures, and both yield false. Other
        /// exceptions, including a malformed address passed to Create before the try, propagate to
        /// the caller.
        /// </summary>
        private static bool IsFileOnUrlAvailable(string url)
        {
            bool isAvailable;

            HttpWebResponse response = null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD";

            try
            {
                response = (HttpWebResponse)request.GetResponse();
                isAvailable = true;
            }
            catch (WebException)
            {
                isAvailable = false;
            }
            finally
            {
                // The response is closed whether or not the request succeeded; it stays null when
                // GetResponse threw.
                if (response != null)
                {
                    response.Close();
                }
            }

            return isAvailable;
        }

        #endregion
    }
}
