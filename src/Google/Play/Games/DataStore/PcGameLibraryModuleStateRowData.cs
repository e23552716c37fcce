using System;

namespace Google.Play.Games.DataStore
{
    /// <summary>
    /// The stored row of the PC game library module state.
    /// </summary>
    public class PcGameLibraryModuleStateRowData
    {
        public byte[] PcGameLibraryModuleStateBytes { get; set; } = Array.Empty<byte>();
    }
}
