using Google.Protobuf;
using Google.Protobuf.Collections;

namespace Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState.Storage
{
    /// <summary>
    /// Filter to retrieve only the data desired from a given proto structure.
    /// Implementation should clone data and return a filtered copy, not the original
    /// parameter value.
    /// </summary>
    public interface IStateFilter<TState> where TState : class, IDeepCloneable<TState>
    {
        /// <summary>
        /// Must return a filtered deep copy and leave the argument unchanged. The IDeepCloneable
        /// constraint is there to make that copy possible.
        /// </summary>
        TState Filter(TState state);
    }
}
