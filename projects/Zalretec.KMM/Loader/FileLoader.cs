using System;
using System.IO;
using System.Net;

namespace Zalretec.Loader
{
    public static class FileLoader
	{
        public const string BACKUP_FILE_ENDING = ".bkp";

		private static bool LoadFileFromInternet(string url, string storePath)
		{
			if (!IsInternetAvailable())
			{
				return false;
			}

			string path = Path.Combine(storePath, Path.GetFileName(url));
			Directory.CreateDirectory(storePath);

			WebClient webClient = new WebClient();
			string backupPath = MakeFileBackup(path);

			try
			{
				webClient.DownloadFile(url, path);
			}
			catch (Exception)
            {
				if (!string.IsNullOrEmpty(backupPath))
                {
					File.Move(backupPath, path);
                }
				return false;
			}

			if (!string.IsNullOrEmpty(backupPath))
			{
				File.Delete(backupPath);
			}

			return true;
		}

		private static string MakeFileBackup(string sourcePath, string backupPath = null)
		{

			if (File.Exists(sourcePath))
			{
				if (backupPath == null)
				{
					backupPath = Path.Combine(Path.GetDirectoryName(sourcePath), Path.GetFileNameWithoutExtension(sourcePath) + BACKUP_FILE_ENDING);
				}
				File.Copy(sourcePath, backupPath, true);
			}
			else
			{
				return string.Empty;
			}

			return backupPath;
		}

		public static bool IsInternetAvailable()
		{
			try
			{
				WebClient webClient = new WebClient();
				using (Stream stream = webClient.OpenRead(Environment.GetEnvironmentVariable("KMM_CONNECTIVITY_CHECK_URL") ?? System.Configuration.ConfigurationManager.AppSettings["KMM_CONNECTIVITY_CHECK_URL"] ?? "http://google.com/generate_204"))
				{
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Loads file specified at url and stores it to localPath. If impossible to download - tries to load from local path. 
		/// </summary>
		/// <param name="localPath">Saving path of the web file</param>
		/// <param name="url">File source path</param>
		/// <param name="useOnlyLocal">If true then tries to load file from local storage and don't downloads it from internet</param>
		/// returns Status
		public static Status LoadFile(string localPath, string url, bool useOnlyLocal = false)
		{
			if (!useOnlyLocal)
			{
				if (LoadFileFromInternet(url, Path.GetDirectoryName(localPath)))
				{
					return Status.UpToDate;
				}
			}
			
			if (File.Exists(localPath))
			{
				return Status.LocalOnly;
			}

			return Status.NotAvailable;
		}
	}

	public enum Status
	{
		UpToDate = 0,
		LocalOnly = 1,
		NotAvailable = 2,
		Skipped = NotAvailable,
		Error = NotAvailable,
		FAILED = NotAvailable
	}
}
