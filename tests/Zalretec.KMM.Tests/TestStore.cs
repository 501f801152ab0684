using System;
using System.IO;
using Xunit;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.HAL;

// The device layers keep static state (loaded documents, log events): run the tests one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalretec.KMM.Tests
{
    /// <summary>
    /// Lays the device descriptions of the download-server stand-in (stubs/DownloadServer) into the program's store
    /// path, as a download would, and turns downloading off.
    /// </summary>
    internal static class TestStore
    {
        internal static string DownloadServer => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DownloadServer");

        internal static void LayDeviceDescriptions()
        {
            foreach (var file in Directory.GetFiles(DownloadServer, "*", SearchOption.AllDirectories))
            {
                // Subfolders are flattened. Files of the same name overwrite each other, and the
                // last one copied wins.
                var target = Path.Combine(HALManager.StorePath, Path.GetFileName(file)); // a download stores every file directly in the store path
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            // Turned off only after the copy, so the laid files are the ones used.
            BALManager.PreventDownloading = true;
        }

        /// <summary>
        /// Points the motor database settings at the MariaDB that tests/db.sh started on this machine, or at a
        /// closed port of this machine when the database shall be unreachable.
        /// </summary>
        internal static void UseMotorDatabase(bool reachable = true)
        {
            Environment.SetEnvironmentVariable("KMM_MOTORDB_SERVER", "127.0.0.1");
            // KMM_TEST_MOTORDB_PORT overrides 3306. Environment variables are process-wide and
            // stay set for later tests, so each database test calls this first.
            Environment.SetEnvironmentVariable("KMM_MOTORDB_PORT", reachable ? Environment.GetEnvironmentVariable("KMM_TEST_MOTORDB_PORT") ?? "3306" : "9");
            Environment.SetEnvironmentVariable("KMM_MOTORDB_DATABASE", "motordb");
            Environment.SetEnvironmentVariable("KMM_MOTORDB_USER", "kmm");
            Environment.SetEnvironmentVariable("KMM_MOTORDB_PASSWORD", "kmm");
        }

        /// <summary>
        /// A fresh, empty store path for the program's own files (XML cache, GCC folder).
        /// </summary>
        internal static string NewStorePath()
        {
            // The Guid in "N" format keeps paths apart between tests. The returned path ends with
            // a directory separator.
            var path = Path.Combine(Path.GetTempPath(), "kmm-test-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
