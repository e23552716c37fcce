using System;

namespace Google.Play.Games.DataStore
{
    /// <summary>
    /// The stored row of the system PC game module state.
    /// </summary>
    public class SystemPcGameModuleStateRowData
    {
        public byte[] SystemPcGameModuleStateBytes { get; set; } = Array.Empty<byte>();
    }
}
