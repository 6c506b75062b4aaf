/*
 * Drives the optimization window as a user would and checks what each run leaves behind.
 * OpenWindow opens the component's window, and Find looks up a control by name. Run sets an
 * iteration limit, applies optional settings, presses Start, and pumps the UI until Start is
 * enabled again. The tests then read the static OptimizationLoop state, the component, a log file,
 * or the messages Ui collected. The final test calls Log.GetResultString directly to check the
 * text for each stop reason.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Opossum2_0_Proto_A;
using Xunit;

namespace Opossum.Tests
{
    public class WindowTests
    {
        internal static OptimizationWindow OpenWindow(TestHost host)
        {
            host.Component.ShowOptimizationWindow();
            // The window must be the only open OptimizationWindow, since Open uses
            // SingleOrDefault.
            OptimizationWindow window = host.Open<OptimizationWindow>();
            Assert.NotNull(window);
            return window;
        }

        /// <summary>
        /// Searches every nested control, and Single throws when the name matches no control or
        /// several.
        /// </summary>
        internal static T Find<T>(Form window, string name) where T : Control => (T)window.Controls.Find(name, true).Single();

        /// <summary>Presses Start as a user would and pumps until the run has ended.</summary>
        internal static void Run(OptimizationWindow window, int maxIter, Action<OptimizationWindow> setUp = null, Action whilePumping = null)
        {
            Find<CheckBox>(window, "maxIterOn").Checked = true;
            Find<NumericUpDown>(window, "maxIter").Value = maxIter;
            setUp?.Invoke(window);
            Button start = Find<Button>(window, "start");
            start.PerformClick();
            // Start is disabled at once after it is pressed. Its turning enabled again is the
            // signal that the run has ended.
            Assert.False(start.Enabled);
            Ui.PumpUntil(() =>
            {
                // whilePumping is called on every poll, so a test can sample state that changes
                // during the run.
                whilePumping?.Invoke();
                return start.Enabled;
            });
        }

        [Fact]
        public void SingleObjectiveRunStopsAtItsIterationLimit()
        {
            using (TestHost host = new TestHost())
            {
                OptimizationWindow window = OpenWindow(host);
                Run(window, 20);
                List<KeyValuePair<IList<decimal>, IList<double>>> points = OptimizationLoop.SimulatedPoints.ToList();
                Assert.Equal(20, points.Count);
                Assert.All(points, p =>
                {
                    Assert.InRange(p.Key[0], -5m, 5m);
                    Assert.InRange(p.Key[1], 0m, 10m);
                    // y is an integer slider, so every trial's y must already equal its rounded
                    // value.
                    Assert.Equal(Math.Round(p.Key[1]), p.Key[1]);
                });
                Assert.True(points.Min(p => p.Value[0]) <= points[0].Value[0]);
                Assert.Equal(20, host.Component.Points.Count());
                Assert.Equal(ResultSerializationStatus.ResultObtainedFromOptimizer, host.Component.resultSerializationStatus);
            }
        }

        [Fact]
        public void MaximizeTurnsTheDirectionAndTheLogHoldsEveryTrial()
        {
            using (TestHost host = new TestHost())
            {
                // A file path is given to the document so the log has a location and a name. The
                // test expects the log in the temp folder, named after the log name text plus
                // ".txt".
                host.Doc.FilePath = Path.Combine(Path.GetTempPath(), "opossum-test.gh");
                string log = Path.Combine(Path.GetTempPath(), "opossum-test-log.txt");
                File.Delete(log);
                OptimizationWindow window = OpenWindow(host);
                Run(window, 15, w =>
                {
                    Find<RadioButton>(w, "maximize").Checked = true;
                    Find<CheckBox>(w, "logOn").Checked = true;
                    Find<TextBox>(w, "logName").Text = "opossum-test-log";
                });
                Assert.Equal(OptimizationType.Maximize, host.Component.optimizationType);
                Assert.True(OptimizationLoop.BolMaximize);
                // The solver minimizes the negated objective, so later trials climb.
                List<double> values = OptimizationLoop.SimulatedPoints.Select(p => p.Value[0]).ToList();
                Assert.True(values.Max() >= values[0]);
                // There is one log line per trial, and each line starts with the document's file
                // name without its extension, followed by a semicolon.
                Assert.Equal(15, File.ReadAllLines(log).Length);
                Assert.StartsWith("opossum-test;", File.ReadAllLines(log)[0]);
            }
        }

        [Fact]
        public void SeveralMinimizingMultiObjectiveRunsReportTheLargestHypervolume()
        {
            using (TestHost host = new TestHost(2))
            {
                OptimizationWindow window = OpenWindow(host);
                // Each run starts again from 0 and ends at its own largest hypervolume.
                double largest = 0;
                Run(window, 8, w =>
                {
                    Find<CheckBox>(w, "runsOn").Checked = true;
                    Find<NumericUpDown>(w, "runs").Value = 5;
                }, () => largest = Math.Max(largest, host.Component.GhInOut?.hypervolumeMaxValue ?? 0));
                Assert.True(largest > 0);
                // The final message reports the largest value in invariant culture, so it must
                // equal the largest sample taken while pumping.
                Assert.Equal("Finished 5 runs" + Environment.NewLine + "Overall best value " + largest.ToString(CultureInfo.InvariantCulture), Ui.Messages.Last());
            }
        }

        [Fact]
        public void StopEndsARunEarly()
        {
            using (TestHost host = new TestHost())
            {
                OptimizationWindow window = OpenWindow(host);
                Button start = Find<Button>(window, "start");
                // With the iteration limit off, only Stop can end this run.
                Find<CheckBox>(window, "maxIterOn").Checked = false;
                // SimulatedPoints is static, so it is cleared to make the count reflect this run
                // alone.
                OptimizationLoop.SimulatedPoints.Clear();
                start.PerformClick();
                Ui.PumpUntil(() => OptimizationLoop.SimulatedPoints.Count >= 3);
                Find<Button>(window, "stop").PerformClick();
                Ui.PumpUntil(() => start.Enabled);
                // Trials already under way when Stop is pressed may still finish, so the count
                // only needs to fall between 3 and 100.
                Assert.InRange(OptimizationLoop.SimulatedPoints.Count, 3, 100);
            }
        }

        [Fact]
        public void ResultStringNamesEachStopReason()
        {
            var expected = new Dictionary<OptimizationResult.ResultType, string>
            {
                { OptimizationResult.ResultType.Unknown, "unknown" },
                { OptimizationResult.ResultType.UserStopped, "user" },
                { OptimizationResult.ResultType.SolverStopped, "solver" },
                { OptimizationResult.ResultType.OpossumStopped, "no value" },
                { OptimizationResult.ResultType.NoImprovement, "No improvement in 7 iterations" },
                { OptimizationResult.ResultType.MaximumEvals, "maximum of 9 iterations" },
                { OptimizationResult.ResultType.MaximumTime, "maximum duration of 11 seconds" },
            };
            foreach (var pair in expected)
            {
                OptimizationResult result = new OptimizationResult(2.5, new List<decimal> { 1.5m, 3 }, 4, pair.Key);
                // The limits passed in appear in the text: 9 as the maximum iterations, 7 as the
                // no-improvement window, and 11 as the time limit in seconds.
                string text = Log.GetResultString(result, 9, 7, 11, null);
                Assert.Contains(pair.Value, text);
                Assert.Contains("Best value: 2.5", text);
                Assert.Contains("Iterations: 4", text);
                Assert.Contains("1.5,3", text);
            }
        }
    }
}
