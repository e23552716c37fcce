namespace Google.Hpe.Service.AppLibrary
{
    /// <summary>
    /// An install that the user started.
    /// </summary>
    public partial class UserInitiatedInstall
    {
        /// <summary>
        /// True while the install session is installing, or finished with success: the game is
        /// not an installed game yet.
        /// </summary>
        public bool IsInstalling()
        {
            return PcInstallSession?.StatusCase == PcGameInstallSession.StatusOneofCase.Installing
                || PcInstallSession?.Finished?.Result == PcGameInstallSession.Types.Finished.Types.Result.Success;
        }
    }
}
