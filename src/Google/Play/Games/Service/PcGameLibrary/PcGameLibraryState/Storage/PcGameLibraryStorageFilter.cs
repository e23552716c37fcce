using Google.Play.Games.Service.PcGameLibrary.Api;
using Google.Protobuf.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState.Storage
{
    /// <summary>
    /// Filters that retrieves from PcGameLibrary only the games that match the criteria
    /// selected in the constructor. If there are multiple filters, the output will return
    /// the games that matches the INDIVIDUAL filter.
    /// 
    /// E.g. filters: inGroup and isInstalled -> returns games in the group or installed
    /// E.g. filters: groupName and isInstalled -> returns games in the group or installed 
    /// </summary>
    public class PcGameLibraryStorageFilter :
        IStateFilter<SystemPcGameModuleState>,
        IStateFilter<PcGameLibraryModuleState>
    {
        private readonly List<Func<PcGameState, bool>> _filters;

        /// <summary>
        /// With no filters given, no game satisfies any of them, so every game is removed.
        /// </summary>
        public PcGameLibraryStorageFilter(params Func<PcGameState, bool>[] filters)
        {
            _filters = new List<Func<PcGameState, bool>>(filters);
        }

        public SystemPcGameModuleState Filter(SystemPcGameModuleState state) 
        { 
            // The state is copied first, so the caller's instance is never changed by the removal
            // below.
            var clone = new SystemPcGameModuleState(state);
            RemoveUnfilteredGames(clone.PcGameStates);
            return clone;
        }

        public PcGameLibraryModuleState Filter(PcGameLibraryModuleState state)
        {
            var clone = new PcGameLibraryModuleState(state);

            // Each library is filtered on its own. A library whose games are all removed stays in
            // the map with an empty game list.
            foreach (var library in clone.PcGameLibraries.Values)
            {
                RemoveUnfilteredGames(library.PcGames);
            }
            return clone;
        }

        private void RemoveUnfilteredGames(MapField<string, PcGameState> pcGames)
        {
            // Collect the keys first to safely remove items from the dictionary
            var keysToRemove = pcGames
                .Where(kvp => !SatisfyAnyFilter(kvp.Value))
                .Select(kvp => kvp.Key)
                .ToList();

            foreach (var key in keysToRemove)
            {
                pcGames.Remove(key);
            }
        }

        private bool SatisfyAnyFilter(PcGameState pcGameState)
        {
            // Filters are checked in order and stop at the first match. Order only affects cost,
            // not the result.
            foreach (var filter in _filters)
            {
                if (filter(pcGameState))
                    return true;
            }
            return false;
        }
    }
}
