/*
 * Runs a distribution task while restore mode is on and checks that the centre still becomes idle
 * afterwards.
 */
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
            centre.UnPause();
            // RestoreMode is static, so the finally block turns it off again for the tests that
            // follow.
            TDbConfig.RestoreMode = true;
            try
            {
                centre.DoTask("Restore test");
            }
            finally
            {
                TDbConfig.RestoreMode = false;
            }

            // WaitForIdle runs on a pool thread with a 5-second limit, so a centre that never goes
            // idle fails the test instead of hanging it.
            Assert.True(Task.Run(() => centre.WaitForIdle()).Wait(5000));
        }
    }
}
