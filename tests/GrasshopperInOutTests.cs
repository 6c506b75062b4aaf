/*
 * Tests GrasshopperInOut, which turns the component's linked sliders and number parameters into
 * variables and objective values. SetInputs and SetOutput have to run before the variables or
 * objectives are read, and each returns false when nothing is linked.
 */
using System.Collections.Generic;
using System.Linq;
using Opossum2_0_Proto_A;
using Xunit;

namespace Opossum.Tests
{
    public class GrasshopperInOutTests
    {
        [Fact]
        public void LinkedSlidersBecomeVariablesWithTheirBounds()
        {
            using (TestHost host = new TestHost(2))
            {
                host.Component.GhInOut_Instantiate();
                GrasshopperInOut io = host.Component.GhInOut;
                Assert.True(io.SetInputs());
                Assert.True(io.SetOutput());
                Assert.True(io.SetSimulators());
                // Each variable keeps its slider's bounds and whether the slider takes whole
                // numbers only.
                Assert.Equal(new[] { "-5;5;False", "0;10;True" }, io.Variables.Select(v => v.LowerB + ";" + v.UpperB + ";" + v.Integer));
                Assert.Equal(2, io.ObjectiveN);
                Assert.True(io.IsMultiObjective);
                Assert.Equal(new[] { 0.8m, 0.8m }, io.GetNormalizedSliderValues());
            }
        }

        [Fact]
        public void SettingTheSlidersRecomputesTheObjectives()
        {
            using (TestHost host = new TestHost(2))
            {
                host.Component.GhInOut_Instantiate();
                GrasshopperInOut io = host.Component.GhInOut;
                io.SetInputs();
                io.SetOutput();
                Assert.Equal(new List<double> { 20, 20 }, io.GetObjectiveValues());
                // The values are in slider units, not normalized: 1 and 4 lie within -5..5 and
                // 0..10, and X takes 1 exactly as given.
                io.SetSliderValues(new List<decimal> { 1, 4 });
                Assert.Equal(1m, host.X.Value);
                // The objectives already reflect the new slider values when they are read straight
                // after the call.
                Assert.Equal(new List<double> { 0, 8 }, io.GetObjectiveValues());
            }
        }

        [Fact]
        public void NothingLinkedOrNothingHeld()
        {
            using (TestHost host = new TestHost(0))
            {
                host.Component.GhInOut_Instantiate();
                GrasshopperInOut io = host.Component.GhInOut;
                Assert.False(io.SetInputs());
                Assert.False(io.SetOutput());
                Assert.False(io.IsMultiObjective);
                // A number parameter that nothing feeds holds no number.
                host.Component.ObjectiveGuids.Add(host.Free.InstanceGuid);
                // A linked parameter counts for SetOutput even when nothing feeds it, and its
                // value comes back as NaN rather than as a missing entry.
                Assert.True(io.SetOutput());
                Assert.True(double.IsNaN(io.GetObjectiveValues().Single()));
            }
        }
    }
}
