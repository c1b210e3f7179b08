/*
 * Uses the fixture's Dexcom helper to plug and then unplug a receiver. It checks that the form's
 * listener raises OnDeviceStatusChange with true and then false, starts the studio when the
 * receiver is plugged, and reports Connected in its state.
 */
using System.Collections.Generic;
using MonitorCommon.Dexcom;
using Xunit;

namespace MonitorCommon.Tests {
    [Collection("Studio")]
    public class MonitorTests {
        private readonly StudioFixture _studio;

        public MonitorTests(StudioFixture studio) {
            _studio = studio;
        }

        [Fact]
        public void PluggedReceiver_RaisesChangeAndStartsStudio() {
            StudioFixture.KillStudio();
            var changes = new List<bool>();
            // The handler is added before plugging so that the first change is not missed, and the
            // finally block removes it again.
            _studio.Form.Listener.OnDeviceStatusChange += changes.Add;
            try {
                StudioFixture.Dexcom("plug");
                Assert.True(StudioFixture.WaitFor(() => changes.Contains(true) && DexcomLauncher.IsStarted()));
                Assert.True(_studio.Form.Listener.MonitorState().Result.Connected);
                StudioFixture.Dexcom("unplug");
                Assert.True(StudioFixture.WaitFor(() => changes.Contains(false)));
            } finally {
                _studio.Form.Listener.OnDeviceStatusChange -= changes.Add;
                // The studio that the plug started is killed so that later tests begin without
                // one.
                StudioFixture.KillStudio();
            }
        }
    }
}
