using static Google.Play.Games.Service.PcGameLibrary.Api.PcGameInstallSession.Types.Finished.Types;

namespace Google.Play.Games.Service.PcGameLibrary.Api
{
    /// <summary>
    /// The state of one PC game, with the rules that the storage keeps games by.
    /// </summary>
    public partial class PcGameState
    {
        /// <summary>
        /// The game is installed, or its install session finished with success.
        /// </summary>
        public bool IsInstallComplete =>
            StateCase == StateOneofCase.Installed || InstallSession?.Finished?.Status == Status.Success;

        /// <summary>
        /// The game's install session is pending, downloading or installing.
        /// </summary>
        public bool IsInstalling => InstallSession?.StatusCase is PcGameInstallSession.StatusOneofCase.Pending
            or PcGameInstallSession.StatusOneofCase.Downloading or PcGameInstallSession.StatusOneofCase.Installing;

        /// <summary>
        /// The game's install session is pausing or paused, or finished as paused.
        /// </summary>
        public bool IsPaused => InstallSession?.StatusCase is PcGameInstallSession.StatusOneofCase.Pausing
            or PcGameInstallSession.StatusOneofCase.Paused || InstallSession?.Finished?.Status == Status.Paused;
    }
}
