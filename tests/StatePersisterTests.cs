/*
 * Checks that StatePersister.Run passes each value committed after it starts to the save delegate,
 * keeps going after a save throws, and stops once the token is cancelled.
 */
using Google.Play.Games.Observables;
using Google.Play.Games.Service.PcGameLibrary.Api;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PcGameLibraryService.Tests
{
    public class StatePersisterTests
    {
        [Fact]
        public void Run_SavesEachValuePastAFailure_UntilCancelled()
        {
            var observable = new MutableProtoObservable<PcGameLibraryId>(new PcGameLibraryId { Id = "initial" });
            var saved = new List<string>();
            using var cancellation = new CancellationTokenSource();
            new StatePersister().Run(observable, id =>
            {
                saved.Add(id.Id);
                // Throws directly from the delegate instead of returning a faulted task, so Run
                // must survive a synchronous exception.
                return id.Id == "failing" ? throw new InvalidOperationException() : Task.CompletedTask;
            }, cancellation.Token);

            observable.Commit(new PcGameLibraryId { Id = "failing" });
            observable.Commit(new PcGameLibraryId { Id = "next" });
            cancellation.Cancel();
            observable.Commit(new PcGameLibraryId { Id = "late" });

            // "initial" is absent, so Run saves only later commits. With no waits in the test, it
            // relies on commits reaching the delegate synchronously.
            Assert.Equal(["failing", "next"], saved);
        }
    }
}
