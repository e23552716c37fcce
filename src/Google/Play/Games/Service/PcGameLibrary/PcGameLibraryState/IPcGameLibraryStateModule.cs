using Google.Hpe.Scoping;
using Google.Hpe.Service.AppLibrary;
using Google.Play.Games.Observables;
using Google.Play.Games.Service.PcGameLibrary.Api;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState
{
    /// <summary>
    /// A module that holds the current state of the local PC game library and system state.
    /// This includes game install info, game group names, and installed state per library.
    /// 
    /// 1. Retrieve the underlying library state via <see cref="GetPcGameLibraryModuleState" />.
    ///    Note that this will return the state of the latest libraries that we've queried this device.
    /// 2. After querying the latest game library state, use <see cref="GetMutableState" /> to retrieve
    ///    the underlying state as a mutable observable, push a mutation, and save the updated state
    ///    to the user cache and PM.
    /// </summary>
    public interface IPcGameLibraryStateModule
    {
        /// <summary>
        /// Returns an asynchronous observable containing the state of the PC game library.
        /// The returned observable may contain stale state, so it is expected for the caller to
        /// mutate using the mutable observable from <see cref="GetMutableState" />, then re-fetch
        /// the observable from this method to receive the updated state.
        /// </summary>
        IAsyncObservable<PcGameLibraryModuleState> GetPcGameLibraryModuleState();

        /// <summary>
        /// Returns the PC game library module state for the AMS.
        /// </summary>
        Task<IAsyncObservable<Api.PcGameLibraryState>> GetLegacyPcGameLibraryAsync();

        /// <summary>
        /// Returns the current underlying state as a mutable proto observable. Use this method if you need
        /// to update the module state in any way.
        /// </summary>
        /// <param name="callerMemberName">
        /// This is used for tracking and debugging to ensure that multiple mutations aren't occurring
        /// without the caller knowing about it.
        /// </param>
        Scoped<MutableProtoObservable<PcGameLibraryModuleState>> GetMutableState(
            [CallerMemberName] string callerMemberName = null);

        /// <summary>
        /// Sets the observable for app library module state.
        /// This allows the units API module to access the app library.
        /// </summary>
        /// <param name="observable">
        /// The observable to set.
        /// </param>
        void SetAppLibraryObservable(IAsyncObservable<AppLibraryModuleState> observable);

        /// <summary>
        /// Returns true if PMI is enabled.
        /// </summary>
        bool IsPmiEnabled { get; }
    }
}
