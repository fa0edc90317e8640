/*
 * Runs DistributionCenter tasks and checks how a pass ends, both in restore mode and when a
 * subtask throws. CompletionContext captures the end of a pass: it runs each posted callback at
 * once on the posting thread, records any exception and signals Done, so that the test can wait
 * with a timeout and then inspect the error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Garrora.Data;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class DistributionCenterTests
    {
        [Fact]
        public void ATaskRunInRestoreModeLeavesTheCentreIdle()
        {
            DistributionCenter centre = new DistributionCenter();
            centre.AddTask(new TimedDistributionTask("Restore test", "", TimedDistributionTask.eTimedTaskPeriod.EveryTime));
            // The centre is unpaused before any task is run.
            centre.UnPause();
            // RestoreMode is static, so the finally block clears it even if DoTask throws.
            TDbConfig.RestoreMode = true;
            try
            {
                centre.DoTask("Restore test");
            }
            finally
            {
                TDbConfig.RestoreMode = false;
            }

            // WaitForIdle runs on a pool thread, so a centre that never goes idle fails the test
            // after five seconds instead of blocking it.
            Assert.True(Task.Run(() => centre.WaitForIdle()).Wait(5000));
        }

        [Fact]
        public void ATimedTaskThatFailsInTheBackgroundPassHasItsErrorHandedOn()
        {
            DistributionCenter centre = new DistributionCenter();
            TimedDistributionTask task = new TimedDistributionTask("Failing test", "", TimedDistributionTask.eTimedTaskPeriod.EveryTime);
            // The subtask always throws, so the pass cannot end cleanly.
            task.AddSubTask("Fails", () => { throw new InvalidOperationException("subtask failed"); });
            centre.AddTask(task);
            centre.UnPause();
            // The pass ends on the caller's context, as on the program's window thread.
            CompletionContext context = new CompletionContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            // DoTimedTasks runs while the custom context is current; the previous context is
            // restored afterwards whatever happens.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                centre.DoTimedTasks();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            Assert.True(context.Done.Wait(5000));
            // Under Mono the task fails before its subtask runs (Mono's WindowsBase has no
            // Dispatcher.Invoke(Action)); either way the pass ends in an error.
            Assert.NotNull(context.Error);
        }

        private class CompletionContext : SynchronizationContext
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public Exception Error;

            public override void Post(SendOrPostCallback d, object state)
            {
                try
                {
                    // The callback runs inline instead of being queued.
                    d(state);
                }
                catch (Exception e)
                {
                    // Each failing callback replaces the error stored before it.
                    Error = e;
                }
                finally
                {
                    // Done is set in finally, so a waiting test is released even when the callback
                    // throws.
                    Done.Set();
                }
            }
        }
    }
}
