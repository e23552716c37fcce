/*
 * Runs PcGameLibraryStateModule over a real SQLite file and JSON flags files. Each test saves or
 * commits states, starts the module, awaits its mutable state scope, and checks what the module
 * published, captured with Collect, and what the storage then holds. The tests cover the PMI flag
 * on and off, the one-time handout of the mutable state, and the mapping of app library states to
 * the legacy library.
 */
using Google.Hpe.Scoping;
using Google.Hpe.Service.AppLibrary;
using Google.Play.Games.DataStore;
using Google.Play.Games.Observables;
using Google.Play.Games.Service.PcGameLibrary.Api;
using Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState;
using Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState.Storage;
using Google.Play.Games.Service.Phenotype;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Google.Hpe.Service.AppLibrary.PcGameInstallSession.Types;
using ApiSession = Google.Play.Games.Service.PcGameLibrary.Api.PcGameInstallSession;
using LibraryStatus = Google.Play.Games.Service.PcGameLibrary.Api.PcGameLibraryState.Types.LibraryStatus;

namespace PcGameLibraryService.Tests
{
    public class PcGameLibraryStateModuleTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty database file.
        /// </summary>
        private readonly PcGameLibraryStorage _storage = new(new SqliteDataStore(Games.TempFile()));

        private PcGameLibraryStateModule NewModule(string flagsJson)
        {
            return new PcGameLibraryStateModule(_storage, new StatePersister(),
                new PhenotypeModule(Games.TempFile(flagsJson)));
        }

        /// <summary>
        /// The observer records synchronously and returns a completed task; with a
        /// MutableProtoObservable source, delivery then runs on the committing thread, so values
        /// are in the list when Commit returns. The subscription is never disposed.
        /// </summary>
        private static List<T> Collect<T>(IAsyncObservable<T> observable)
        {
            var values = new List<T>();
            observable.Subscribe(value =>
            {
                values.Add(value);
                return Task.CompletedTask;
            });
            return values;
        }

        [Fact]
        public async Task PmiOn_LoadsFilteredLibraryAndSavesCommits()
        {
            // game1 is Uninstalling, one of the Dropped states, so the load must filter it out.
            await _storage.SaveLibraryStateAsync(Games.Library(Games.Installed(), Games.Uninstalling()));
            var module = NewModule("""{"pmiClientFeature": {"enablePmi": true}}""");
            var published = Collect(module.GetPcGameLibraryModuleState());
            var scope = module.GetMutableState();

            module.Start();
            var state = await scope.Value;

            Assert.True(module.IsPmiEnabled);
            // The last published value must hold only game0: the stored game1 is gone.
            Assert.Equal(Games.Library(Games.Installed()), published.Last());
            // Both games are Kept states, so the saved copy must equal the commit exactly.
            var committed = Games.Library(Games.Installed(), Games.Installed());
            state.Commit(committed);
            // The test expects the save to have finished by the time Commit returns.
            Assert.Equal(committed, await _storage.LoadLibraryStateAsync());
        }

        /// <summary>
        /// The second case leaves the flag out entirely and expects it to read as off.
        /// </summary>
        [Theory]
        [InlineData("""{"pmiClientFeature": {"enablePmi": false}}""")]
        [InlineData("{}")]
        public async Task PmiOff_PublishesEmptyAndSavesNothing(string flagsJson)
        {
            var stored = Games.Library(Games.Installed());
            await _storage.SaveLibraryStateAsync(stored);
            var module = NewModule(flagsJson);
            var published = Collect(module.GetPcGameLibraryModuleState());
            var scope = module.GetMutableState();

            module.Start();
            (await scope.Value).Commit(Games.Library());

            Assert.False(module.IsPmiEnabled);
            // The first published value is an empty state, not the stored library, so with PMI off
            // the stored data is not published.
            Assert.Equal(new PcGameLibraryModuleState(), published.First());
            // The earlier commit of an empty home library must not have replaced the stored one.
            Assert.Equal(stored, await _storage.LoadLibraryStateAsync());
        }

        [Fact]
        public void GetMutableState_GivesTheLiveScopeOnce()
        {
            var module = NewModule("{}");

            // Only identity is compared, so no Start is needed. The second call yields the shared
            // Invalidated scope, whose value is a cancelled task, so awaiting it would throw.
            Assert.NotSame(Scoped<MutableProtoObservable<PcGameLibraryModuleState>>.Invalidated, module.GetMutableState());
            Assert.Same(Scoped<MutableProtoObservable<PcGameLibraryModuleState>>.Invalidated, module.GetMutableState());
        }

        [Fact]
        public async Task LegacyLibrary_MapsEachAppState()
        {
            var module = NewModule("{}");
            var appLibrary = new MutableProtoObservable<AppLibraryModuleState>(new AppLibraryModuleState());
            module.SetAppLibraryObservable(appLibrary);
            var legacy = Collect(await module.GetLegacyPcGameLibraryAsync());
            // 5 of 10 bytes at 2 bytes per second, checked later on the downloading and paused
            // games.
            var progress = new Google.Hpe.Service.AppLibrary.DownloadProgress
            {
                BytesDownloaded = 5, BytesTotal = 10, SpeedMetrics = new() { LatestRecordedBytesPerSecond = 2 }
            };
            // One app per install status. downloadingBytes has only byte counts, which the test
            // expects under DownloadProgress, TotalBytes 500 becoming BytesTotal 500; success is
            // expected as Installing, as UserInitiatedInstall.IsInstalling treats a successful
            // finish as still installing; error's TimestampMs 7 is expected as FinishedTimestampMs
            // 7.
            var sessions = new Dictionary<string, Google.Hpe.Service.AppLibrary.PcGameInstallSession>
            {
                ["pending"] = new() { Pending = new Pending() },
                ["downloading"] = new() { Downloading = new Downloading { ProgressPercentage = 50, DownloadProgress = progress } },
                ["downloadingBytes"] = new() { Downloading = new Downloading { FinishedBytes = 0, TotalBytes = 500 } },
                ["installing"] = new() { Installing = new Installing() },
                ["success"] = new() { Finished = new Finished { Result = Finished.Types.Result.Success } },
                ["error"] = new() { Finished = new Finished { Result = Finished.Types.Result.Error, TimestampMs = 7 } },
                ["canceling"] = new() { Canceling = new Canceling() },
                ["paused"] = new() { Paused = new Paused { DownloadProgress = progress } },
                ["pausing"] = new() { Pausing = new Pausing() },
            };
            // The Empty app library status is expected to map to the Ready library status.
            var state = new AppLibraryModuleState { PcGameLibraryStatus = PcGameLibraryStatus.Empty };
            foreach (var (name, session) in sessions)
            {
                state.PcGames[name] = new PcApp
                {
                    PackageName = name, UserInitiatedInstall = new UserInitiatedInstall { PcInstallSession = session }
                };
            }
            state.PcGames["uninstalling"] = new PcApp
            {
                UserInitiatedUninstall = new UserInitiatedUninstall { Status = UserInitiatedUninstall.Types.Status.Uninstalling }
            };
            // PlayExeLocation and InstalledTimestampMs are expected as LauncherPath and
            // InstalledTimestampMs.
            state.PcGames["installed"] = new PcApp { InstalledGame = new PcLibraryGame { PlayExeLocation = "a.exe", InstalledTimestampMs = 3 } };
            // An app with no install, uninstall or installed game is expected to map to a game
            // with no state set.
            state.PcGames["none"] = new PcApp { PackageName = "none" };

            // The observable was never started, so nothing was published before this commit and
            // this gives the first legacy value.
            appLibrary.Commit(state);
            appLibrary.Commit(new AppLibraryModuleState
            {
                PcGames = { ["broken"] = new PcApp { UserInitiatedInstall = new UserInitiatedInstall() } }
            });
            appLibrary.Commit(new AppLibraryModuleState { PcGameLibraryStatus = PcGameLibraryStatus.Loading });

            // Three commits give two legacy values: the one whose install has no session yields
            // none, so legacy[1] is the Loading state.
            Assert.Equal(2, legacy.Count);
            Assert.Equal(LibraryStatus.Loading, legacy[1].LibraryStatus);
            var games = legacy[0].PcGames;
            Assert.Equal(LibraryStatus.Ready, legacy[0].LibraryStatus);
            // Every mapped game is expected to be of the Pmi type.
            Assert.All(games.Values, game => Assert.Equal(PcGameState.Types.PcGameType.Pmi, game.PcGameType));
            Assert.Equal("pending", games["pending"].PackageName);
            Assert.Equal(ApiSession.StatusOneofCase.Pending, games["pending"].InstallSession.StatusCase);
            Assert.Equal(50, games["downloading"].InstallSession.Downloading.ProgressPercentage);
            Assert.Equal(2, games["downloading"].InstallSession.Downloading.DownloadProgress.SpeedMetrics.LatestRecordedBytesPerSecond);
            Assert.Equal(500, games["downloadingBytes"].InstallSession.Downloading.DownloadProgress.BytesTotal);
            Assert.Equal(ApiSession.StatusOneofCase.Installing, games["installing"].InstallSession.StatusCase);
            Assert.Equal(ApiSession.StatusOneofCase.Installing, games["success"].InstallSession.StatusCase);
            Assert.Equal(new ApiSession.Types.Finished { Status = ApiSession.Types.Finished.Types.Status.Error, FinishedTimestampMs = 7 },
                games["error"].InstallSession.Finished);
            Assert.Equal(ApiSession.StatusOneofCase.Canceling, games["canceling"].InstallSession.StatusCase);
            Assert.Equal(5, games["paused"].InstallSession.Paused.DownloadProgress.BytesDownloaded);
            // Pausing carried no progress, so none is expected after mapping.
            Assert.Null(games["pausing"].InstallSession.Pausing.DownloadProgress);
            Assert.Equal(PcGameUninstallSession.Types.Status.Uninstalling, games["uninstalling"].UninstallSession.Status);
            Assert.Equal(new PcGameInstalled { LauncherPath = "a.exe", InstalledTimestampMs = 3 }, games["installed"].Installed);
            Assert.Equal(PcGameState.StateOneofCase.None, games["none"].StateCase);
        }
    }
}
