/*
 * Holds the PC game library state and exposes it in two forms. The constructor builds a scoped
 * provider that waits for the phenotype flags controller. If the PMI flag is off, it publishes the
 * empty state. Otherwise it loads the stored state, commits it and hands the observable to the
 * state persister until module shutdown. GetMutableState gives that scope to its first caller
 * only. A legacy view is built lazily: GetLegacyPcGameLibraryAsync waits for the app library
 * observable passed to SetAppLibraryObservable, then maps each AppLibraryModuleState to an
 * Api.PcGameLibraryState through the static converters.
 */
using Google.Hpe.Scoping;
using Google.Hpe.Scoping.BssStages;
using Google.Hpe.Service.AppLibrary;
using Google.Hpe.Utils;
using Google.Play.Games.Logging;
using Google.Play.Games.Observables;
using Google.Play.Games.Service.PcGameLibrary.Api;
using Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState.Storage;
using Google.Play.Games.Service.Phenotype;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static Google.Hpe.Service.AppLibrary.PcGameInstallSession.Types;
using Task = System.Threading.Tasks.Task;
using PcGameInstallSession = Google.Play.Games.Service.PcGameLibrary.Api.PcGameInstallSession;
using DownloadProgress = Google.Play.Games.Service.PcGameLibrary.Api.DownloadProgress;
using DownloadSpeedMetrics = Google.Play.Games.Service.PcGameLibrary.Api.DownloadSpeedMetrics;
using static Google.Play.Games.Service.PcGameLibrary.Api.PcGameLibraryState.Types;

namespace Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState
{
    public sealed class PcGameLibraryStateModule : Module<Runnable>, IPcGameLibraryStateModule
    {
        public PcGameLibraryStateModule(IPcGameLibraryStorage pcGameLibraryStorage, IStatePersister statePersister,
            IPhenotypeModule phenotypeModule)
        {
            // Lazy defers the Map call until GetLegacyPcGameLibraryAsync has assigned
            // _almObservable, which GetLegacyLibrary dereferences. It also means every later
            // caller gets the same mapped observable.
            _legacyGameLibraryState = new Lazy<IAsyncObservable<Api.PcGameLibraryState>>(GetLegacyLibrary);
            // The provider lambda receives the active flags controller; its second argument is not
            // used. Both branches return the same _pcGameLibraryModuleState instance.
            _scopedPcGameLibraryModuleState = WhenActive(phenotypeModule.FlagsController)
                .AsyncProvide(async (controller, ignored) =>
                {
                    // Comparing with "!= true" treats a missing PmiClientFeature the same as an
                    // explicit false.
                    if (controller.Flags.PmiClientFeature?.EnablePmi != true)
                    {
                        // PMI disabled.
                        _log.Warn("PMI games are disabled. Loading empty library of games");
                        // Only the initial empty PcGameLibraryModuleState is published here.
                        // Storage is not read, no persister is started, and IsPmiEnabled stays
                        // false.
                        _pcGameLibraryModuleState.StartPublishing();
                        return _pcGameLibraryModuleState;
                    }

                    var initialState = await pcGameLibraryStorage.LoadLibraryStateAsync();
                    // The loaded state is committed before statePersister.Run receives the
                    // observable, so it is already in place when the persister begins. Saves go
                    // through SaveLibraryStateAsync until ModuleShutdownToken is cancelled.
                    _pcGameLibraryModuleState.Commit(initialState);
                    statePersister.Run(_pcGameLibraryModuleState, pcGameLibraryStorage.SaveLibraryStateAsync,
                        ModuleShutdownToken);
                    // This is set only after loading and starting the persister, so reads before
                    // the scope is provided see false.
                    IsPmiEnabled = true;
                    return _pcGameLibraryModuleState;
                });
        }

        public void SetAppLibraryObservable(
            IAsyncObservable<AppLibraryModuleState> observable)
        {
            // TrySetResult keeps only the first observable; later calls are silently ignored.
            _appLibraryModuleTcs.TrySetResult(observable);
        }

        public Scoped<MutableProtoObservable<PcGameLibraryModuleState>> GetMutableState(
            [CallerMemberName] string? callerMemberName = null)
        {
            _log.Info($"GetMutableState called by {callerMemberName}");
            // GetAndSet returns the previous value, so only the first call sees false and receives
            // the scope. Every later call logs a warning and gets an invalidated scope, which
            // leaves a single holder of the mutable state.
            if (_pcGameLibraryModuleStateProvided.GetAndSet(true))
            {
                _log.Warn($"{nameof(_pcGameLibraryModuleState)} has already been provided");
                return Scoped<MutableProtoObservable<PcGameLibraryModuleState>>.Invalidated;
            }

            return _scopedPcGameLibraryModuleState;
        }

        /// <summary>
        /// This is the same observable the mutable scope wraps, exposed read-only. Before the scope
        /// is provided it holds the empty initial state.
        /// </summary>
        public IAsyncObservable<PcGameLibraryModuleState> GetPcGameLibraryModuleState()
        {
            return _pcGameLibraryModuleState;
        }

        public bool IsPmiEnabled { get; private set; }

        public async Task<IAsyncObservable<Api.PcGameLibraryState>> GetLegacyPcGameLibraryAsync()
        {
            // This waits until SetAppLibraryObservable has run. The field is reassigned on each
            // call, but the Lazy reads it only on its first Value.
            _almObservable = await _appLibraryModuleTcs.Task;
            return _legacyGameLibraryState.Value;
        }

        private IAsyncObservable<Api.PcGameLibraryState> GetLegacyLibrary()
        {
            return _almObservable!.Map(ToPcGameLibraryState);
        }

        /// <summary>
        /// Builds one library under the process-wide _legacyGameLibraryId. Each PcGames entry is
        /// keyed by package name and converted independently, so an exception from any converter
        /// fails the whole mapping.
        /// </summary>
        private static Api.PcGameLibraryState ToPcGameLibraryState(AppLibraryModuleState state)
        {
            _log.Debug($"processing PcGames state: {state.PcGames}");
            var pcGameLibraryState = new Api.PcGameLibraryState
            {
                LibraryId = _legacyGameLibraryId,
                LibraryStatus = GetLibraryStatus(state.PcGameLibraryStatus),
            };

            foreach (var (packageName, pcApp) in state.PcGames)
            {
                pcGameLibraryState.PcGames.Add(packageName, GetPcGameState(pcApp));
            }

            return pcGameLibraryState;
        }

        /// <summary>
        /// Empty is reported as Ready, so an empty library does not appear to be loading. Any
        /// status not listed throws ArgumentOutOfRangeException out of the mapping.
        /// </summary>
        private static LibraryStatus GetLibraryStatus(PcGameLibraryStatus pcGameLibraryStatus)
        {
            return pcGameLibraryStatus switch
            {
                PcGameLibraryStatus.Unknown => LibraryStatus.Unknown,
                PcGameLibraryStatus.Empty => LibraryStatus.Ready,
                PcGameLibraryStatus.Loading => LibraryStatus.Loading,
                PcGameLibraryStatus.Error => LibraryStatus.Error,
                _ => throw new ArgumentOutOfRangeException(nameof(pcGameLibraryStatus), pcGameLibraryStatus, null)
            };
        }

        /// <summary>
        /// Every game is tagged as Pmi and carries its package name. The StateCase oneof decides
        /// which one of InstallSession, Installed or UninstallSession is filled.
        /// </summary>
        private static PcGameState GetPcGameState(PcApp pcApp)
        {
            var pcGameState = new PcGameState
            {
                PcGameType = PcGameState.Types.PcGameType.Pmi,
                PackageName = pcApp.PackageName,
            };
            switch (pcApp.StateCase)
            {
                case PcApp.StateOneofCase.UserInitiatedInstall:
                    pcGameState.InstallSession = GetPcGameInstallSession(pcApp.UserInitiatedInstall);
                    break;
                case PcApp.StateOneofCase.InstalledGame:
                    pcGameState.Installed = GetPcGameInstalled(pcApp.InstalledGame);
                    break;
                case PcApp.StateOneofCase.UserInitiatedUninstall:
                    pcGameState.UninstallSession = new PcGameUninstallSession
                    {
                        Status = ConvertStatus(pcApp.UserInitiatedUninstall.Status)
                    };
                    break;
                // With no state set, the game keeps only its type and package name.
                case PcApp.StateOneofCase.None: return pcGameState;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pcApp.StateCase), pcApp.StateCase, null);
            }

            return pcGameState;
        }

        /// <summary>
        /// PlayExeLocation becomes LauncherPath; the two timestamps are copied unchanged.
        /// </summary>
        private static PcGameInstalled GetPcGameInstalled(PcLibraryGame pcLibraryGame)
        {
            return new PcGameInstalled
            {
                LauncherPath = pcLibraryGame.PlayExeLocation,
                InstalledTimestampMs = pcLibraryGame.InstalledTimestampMs,
                LastLaunchedTimestampMs = pcLibraryGame.LastLaunchedTimestampMs
            };
        }

        private static PcGameUninstallSession.Types.Status ConvertStatus(UserInitiatedUninstall.Types.Status status)
        {
            return status switch
            {
                UserInitiatedUninstall.Types.Status.PreparingToUninstall => PcGameUninstallSession.Types.Status
                    .PreparingToUninstall,
                UserInitiatedUninstall.Types.Status.Uninstalling => PcGameUninstallSession.Types.Status.Uninstalling,
                UserInitiatedUninstall.Types.Status.Completed => PcGameUninstallSession.Types.Status.Completed,
                _ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
            };
        }

        /// <summary>
        /// A UserInitiatedInstall without a PcInstallSession throws InvalidOperationException
        /// rather than producing an empty session.
        /// </summary>
        private static PcGameInstallSession GetPcGameInstallSession(UserInitiatedInstall pcAppUserInitiated)
        {
            var pcInstallSession = pcAppUserInitiated.PcInstallSession;
            if (pcInstallSession is null)
            {
                throw new InvalidOperationException("invalid PcInstallSession");
            }

            // For Downloading, the detailed DownloadProgress message is preferred, with a fallback
            // to the raw FinishedBytes/TotalBytes pair. Installing is reported with a fixed 0.0
            // percentage. A Finished session whose install is still running, per IsInstalling, is
            // reported as Installing at 0.0 instead of Finished. Paused and Pausing use
            // null-conditional access, so a missing sub-message yields null progress.
            return pcInstallSession.StatusCase switch
            {
                Hpe.Service.AppLibrary.PcGameInstallSession.StatusOneofCase.Pending => new PcGameInstallSession
                {
                    Pending = new PcGameInstallSession.Types.Pending()
                },
                Hpe.Service.AppLibrary.PcGameInstallSession.StatusOneofCase.Downloading => new PcGameInstallSession
                {
                    Downloading = new PcGameInstallSession.Types.Downloading
                    {
                        ProgressPercentage = pcInstallSession.Downloading.ProgressPercentage,
                        DownloadProgress = pcInstallSession.Downloading.DownloadProgress is not null
                            ? ConvertDownloadProgress(pcInstallSession.Downloading.DownloadProgress)
                            : ConvertDownloadProgress(pcInstallSession.Downloading.FinishedBytes,
                                pcInstallSession.Downloading.TotalBytes)
                    }
                },
                Hpe.Service.AppLibrary.PcGameInstallSession.StatusOneofCase.Installing => new PcGameInstallSession
                {
                    Installing = new PcGameInstallSession.Types.Installing
                    {
                        InstallPercentage = 0.0
                    }
                },
                Hpe.Service.AppLibrary.PcGameInstallSession.StatusOneofCase.Finished => pcAppUserInitiated.IsInstalling()
                    ? new PcGameInstallSession
                    {
                        Installing = new PcGameInstallSession.Types.Installing
                        {
                            InstallPercentage = 0.0
                        }
                    }
                    : new PcGameInstallSession
                    {
                        Finished = new PcGameInstallSession.Types.Finished
                        {
                            Status = ToFinishedStatus(pcInstallSession.Finished.Result),
                            FinishedTimestampMs = pcInstallSession.Finished.TimestampMs,
                        }
                    },
                Hpe.Service.AppLibrary.PcGameInstallSession.StatusOneofCase.Canceling => new PcGameInstallSession
                {
                    Canceling = new PcGameInstallSession.Types.Canceling()
                },
                Hpe.Service.AppLibrary.PcGameInstallSession.StatusOneofCase.Paused => new PcGameInstallSession
                {
                    Paused = new PcGameInstallSession.Types.Paused()
                    {
                        DownloadProgress = ConvertDownloadProgress(pcInstallSession.Paused?.DownloadProgress)
                    }
                },
                Hpe.Service.AppLibrary.PcGameInstallSession.StatusOneofCase.Pausing => new PcGameInstallSession
                {
                    Pausing = new PcGameInstallSession.Types.Pausing()
                    {
                        DownloadProgress = ConvertDownloadProgress(pcInstallSession.Pausing?.DownloadProgress)
                    }
                },

                _ => throw new ArgumentOutOfRangeException(nameof(pcInstallSession.StatusCase),
                    pcInstallSession.StatusCase, "could not convert to PcAppInstallSession")
            };
        }

        /// <summary>
        /// Returns null only when both counts are zero or negative. For example, 0 finished of 500
        /// total gives a 0/500 progress, while 0 of 0 gives null.
        /// </summary>
        private static DownloadProgress? ConvertDownloadProgress(long finishedBytes, long totalBytes)
        {
            if (finishedBytes <= 0 && totalBytes <= 0)
            {
                return null;
            }

            return new DownloadProgress
            {
                BytesDownloaded = finishedBytes,
                BytesTotal = totalBytes
            };
        }

        /// <summary>
        /// Copies the byte counts and ETA. Of the speed metrics, only the latest recorded bytes per
        /// second is carried over, and metrics stay null when the source has none.
        /// </summary>
        private static DownloadProgress? ConvertDownloadProgress(Hpe.Service.AppLibrary.DownloadProgress? downloadProgress)
        {
            if (downloadProgress is null)
            {
                return null;
            }
            return new DownloadProgress()
            {
                BytesDownloaded = downloadProgress.BytesDownloaded,
                BytesTotal = downloadProgress.BytesTotal,
                EtaSeconds = downloadProgress.EtaSeconds,
                SpeedMetrics = downloadProgress.SpeedMetrics is not null 
                    ? new DownloadSpeedMetrics() {
                        LatestRecordedBytesPerSecond = downloadProgress.SpeedMetrics.LatestRecordedBytesPerSecond,
                    } : null
            };
        }

        /// <summary>
        /// Maps each finish result to the status of the same name; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static PcGameInstallSession.Types.Finished.Types.Status ToFinishedStatus(
            Hpe.Service.AppLibrary.PcGameInstallSession.Types.Finished.Types.Result result)
        {
            return result switch
            {
                Hpe.Service.AppLibrary.PcGameInstallSession.Types.Finished.Types.Result.Success => PcGameInstallSession
                    .Types.Finished.Types.Status.Success,
                Hpe.Service.AppLibrary.PcGameInstallSession.Types.Finished.Types.Result.Error => PcGameInstallSession
                    .Types.Finished.Types.Status.Error,
                Hpe.Service.AppLibrary.PcGameInstallSession.Types.Finished.Types.Result.Canceled =>
                    PcGameInstallSession.Types.Finished.Types.Status.Canceled,
                Hpe.Service.AppLibrary.PcGameInstallSession.Types.Finished.Types.Result.Paused =>
                    PcGameInstallSession
                        .Types.Finished.Types.Status.Paused,
                _ => throw new ArgumentOutOfRangeException(nameof(result), result, null)
            };
        }

        private static readonly Logger _log = Logger.ForEnclosingType();
        /// <summary>
        /// This is static, so every instance and every legacy mapping in the process shares one
        /// generated library id.
        /// </summary>
        private static readonly PcGameLibraryId _legacyGameLibraryId = PcGameLibraryId.FromNewGuid();

        private readonly Lazy<IAsyncObservable<Api.PcGameLibraryState>> _legacyGameLibraryState;
        /// <summary>
        /// RunContinuationsAsynchronously keeps awaiting callers from resuming inline on the thread
        /// that calls SetAppLibraryObservable.
        /// </summary>
        private readonly TaskCompletionSource<IAsyncObservable<AppLibraryModuleState>> _appLibraryModuleTcs = new(
            TaskCreationOptions.RunContinuationsAsynchronously);
        private IAsyncObservable<AppLibraryModuleState>? _almObservable;

        /// <summary>
        /// This starts false and is flipped by the first GetMutableState call.
        /// </summary>
        private AtomicBoolean _pcGameLibraryModuleStateProvided;

        /// <summary>
        /// A single observable shared by the mutable scope and GetPcGameLibraryModuleState,
        /// starting from an empty PcGameLibraryModuleState.
        /// </summary>
        private readonly MutableProtoObservable<PcGameLibraryModuleState> _pcGameLibraryModuleState =
            new(new PcGameLibraryModuleState());

        /// <summary>
        /// This scope is built by the constructor's WhenActive chain and handed out once by
        /// GetMutableState.
        /// </summary>
        private readonly BuiltScopedEntity<MutableProtoObservable<PcGameLibraryModuleState>>
            _scopedPcGameLibraryModuleState;
    }
}
