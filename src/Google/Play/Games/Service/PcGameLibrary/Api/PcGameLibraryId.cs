using System;

namespace Google.Play.Games.Service.PcGameLibrary.Api
{
    /// <summary>
    /// Identifies a PC game library.
    /// </summary>
    public partial class PcGameLibraryId
    {
        /// <summary>
        /// Returns an id made from a new GUID.
        /// </summary>
        public static PcGameLibraryId FromNewGuid()
        {
            return new PcGameLibraryId { Id = Guid.NewGuid().ToString() };
        }
    }
}
