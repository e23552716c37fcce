using System.Threading.Tasks;

namespace Google.Play.Games.DataStore
{
    /// <summary>
    /// Loads and saves the serialized module states on this device.
    /// </summary>
    public interface IDataStore
    {
        /// <summary>
        /// A state never saved loads as zero bytes.
        /// </summary>
        Task<PcGameLibraryModuleStateRowData> LoadPcGameLibraryModuleStateAsync();

        Task SavePcGameLibraryModuleStateAsync(PcGameLibraryModuleStateRowData data);

        /// <summary>
        /// A state never saved loads as zero bytes.
        /// </summary>
        Task<SystemPcGameModuleStateRowData> LoadSystemPcGameModuleStateAsync();

        Task SaveSystemPcGameModuleStateAsync(SystemPcGameModuleStateRowData data);
    }
}
