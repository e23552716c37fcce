/*
 * Builds the fixtures the tests compare: single game states, a one-library module state and
 * temporary files. Kept and Dropped follow PcGameState's rules: each Kept game has
 * IsInstallComplete, IsInstalling or IsPaused true, and each Dropped game has all three false; a
 * Finished Error session, for example, is neither complete, in progress nor paused.
 */
using Google.Play.Games.Service.PcGameLibrary.Api;
using System.IO;
using static Google.Play.Games.Service.PcGameLibrary.Api.PcGameInstallSession.Types;

namespace PcGameLibraryService.Tests
{
    /// <summary>
    /// Game states and files that the tests share.
    /// </summary>
    internal static class Games
    {
        public static PcGameState Installed() => new() { Installed = new PcGameInstalled { LauncherPath = "a.exe" } };

        public static PcGameState Install(PcGameInstallSession session) => new() { InstallSession = session };

        public static PcGameState Finished(Finished.Types.Status status) =>
            Install(new PcGameInstallSession { Finished = new Finished { Status = status } });

        public static PcGameState Uninstalling() => new()
        {
            UninstallSession = new PcGameUninstallSession { Status = PcGameUninstallSession.Types.Status.Uninstalling }
        };

        /// <summary>
        /// Games the storage keeps: installed, installing or paused.
        /// </summary>
        public static PcGameState[] Kept() =>
        [
            Installed(),
            Finished(PcGameInstallSession.Types.Finished.Types.Status.Success),
            Install(new PcGameInstallSession { Pending = new Pending() }),
            Install(new PcGameInstallSession { Downloading = new Downloading() }),
            Install(new PcGameInstallSession { Installing = new Installing() }),
            Install(new PcGameInstallSession { Pausing = new Pausing() }),
            Install(new PcGameInstallSession { Paused = new Paused() }),
            Finished(PcGameInstallSession.Types.Finished.Types.Status.Paused),
        ];

        /// <summary>
        /// Games the storage drops.
        /// </summary>
        public static PcGameState[] Dropped() =>
        [
            new PcGameState(),
            Uninstalling(),
            Finished(PcGameInstallSession.Types.Finished.Types.Status.Error),
            Install(new PcGameInstallSession { Canceling = new Canceling() }),
        ];

        /// <summary>
        /// Keys games by position under one library named home: Library(Installed(),
        /// Uninstalling()) gives game0 installed and game1 uninstalling. Library() with no games
        /// still has the home entry, so it does not equal an empty PcGameLibraryModuleState.
        /// </summary>
        public static PcGameLibraryModuleState Library(params PcGameState[] games)
        {
            var library = new PcGameLibraryState();
            for (var i = 0; i < games.Length; i++)
            {
                library.PcGames.Add($"game{i}", games[i]);
            }
            return new PcGameLibraryModuleState { PcGameLibraries = { ["home"] = library } };
        }

        public static string TempFile(string contents = "")
        {
            // GetTempFileName creates an empty file, which SQLite opens as an empty database;
            // WriteAllText then overwrites it, here with flags JSON.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, contents);
            return path;
        }
    }
}
