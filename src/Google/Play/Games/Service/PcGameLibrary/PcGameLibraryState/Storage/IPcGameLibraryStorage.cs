using Google.Play.Games.Service.PcGameLibrary.Api;
using System.Threading.Tasks;

namespace Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState.Storage
{
    /// <summary>
    /// Handles retrieving and saving the PC game library modular state from device storage asynchronously.
    /// </summary>
    public interface IPcGameLibraryStorage
    {
        /// <summary>
        /// Loads the <see cref="SystemPcGameModuleState" /> from device storage.
        /// </summary>
        Task<SystemPcGameModuleState> LoadSystemStateAsync();

        /// <summary>
        /// Saves the specified <see cref="SystemPcGameModuleState" /> to device storage.
        /// </summary>
        Task SaveSystemStateAsync(SystemPcGameModuleState state);

        /// <summary>
        /// Loads the <see cref="PcGameLibraryModuleState" /> from device storage.
        /// </summary>
        Task<PcGameLibraryModuleState> LoadLibraryStateAsync();

        /// <summary>
        /// Saves the specified <see cref="PcGameLibraryModuleState" /> to device storage.
        /// </summary>
        Task SaveLibraryStateAsync(PcGameLibraryModuleState state);
    }
}
