/*
 * Runs each solver preset from SolverList against the two-slider test document and checks that it
 * improves on its first trial. Io readies the component's GrasshopperInOut by setting its inputs
 * and outputs. RunEveryPreset then sets the static OptimizationLoop limits and expert settings,
 * resets the hypervolume state, and hands each solver an evaluate delegate that records every
 * trial. Each test adds its own check on the recorded trials. A final test checks the CMA-ES start
 * point and that solvers reject presets that are not theirs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opossum2_0_Proto_A;
using Opossum2_0_Proto_A.Solvers;
using Xunit;

namespace Opossum.Tests
{
    public class SolverTests
    {
        /// <summary>
        /// Inputs and outputs are set before the GrasshopperInOut is returned, because the tests
        /// read Variables, slider values and objective flags from it.
        /// </summary>
        private static GrasshopperInOut Io(TestHost host)
        {
            host.Component.GhInOut_Instantiate();
            host.Component.GhInOut.SetInputs();
            host.Component.GhInOut.SetOutput();
            return host.Component.GhInOut;
        }

        /// <summary>Runs each preset for 40 trials on f1 (and f2), seeded, and returns the trials.</summary>
        private static void RunEveryPreset(GrasshopperInOut io, bool multi, Action<List<IList<decimal>>, List<double>> check)
        {
            OptimizationLoop.BolMaxIter = true;
            OptimizationLoop.MaxIter = 40;
            List<string> presets = SolverList.GetPresetNames(multi);
            Assert.NotEmpty(presets);
            for (int i = 0; i < presets.Count; i++)
            {
                // The preset's default parameters are joined onto one line by replacing newlines
                // with spaces. A fixed seed is appended so each preset's 40 trials repeat from run
                // to run.
                OptimizationLoop.ExpertSettings = SolverList.GetDefaultCommandLineParametersByIndex(multi, i).Replace(Environment.NewLine, " ") + " --rand_seed 7";
                // As OptimizationLoop does at the start of each run.
                io.hypervolumeValueList = new List<double>();
                io.hypervolumeMaxValue = 0;
                var trials = new List<IList<decimal>>();
                var sums = new List<double>();
                Func<IList<decimal>, IList<double>> evaluate = p =>
                {
                    // A null parameter list gets NaN back and is not recorded, so only real trials
                    // count towards the 40.
                    if (p == null)
                        return new List<double> { double.NaN };
                    double x = (double)p[0], y = (double)p[1];
                    List<double> f = new List<double> { (x - 1) * (x - 1) + (y - 4) * (y - 4), (x + 1) * (x + 1) + (y - 6) * (y - 6) };
                    trials.Add(p);
                    // Multi-objective presets are judged on f1 + f2, single-objective presets on
                    // f1 alone. At the start point x = 3, y = 8, f1 = 4 + 16 = 20.
                    sums.Add(multi ? f.Sum() : f[0]);
                    return multi ? f : f.Take(1).ToList();
                };
                ISolver solver = SolverList.GetSolverByIndex(multi, i, io.GetNormalizedSliderValues());
                Assert.True(solver.RunSolver(io.Variables, evaluate, presets[i], io.ComponentFolder, io.DocumentPath, io));
                Assert.Equal(40, trials.Count);
                // The preset name is the failure message, so a failing assertion names the preset
                // that did not improve on its first trial.
                Assert.True(sums.Min() < sums[0], presets[i]);
                check(trials, sums);
            }
        }

        [Fact]
        public void EverySingleObjectivePresetImproves()
        {
            using (TestHost host = new TestHost(1))
            {
                GrasshopperInOut io = Io(host);
                // With one linked objective, the component must not treat the run as
                // multi-objective.
                RunEveryPreset(io, false, (trials, sums) => Assert.False(io.isMultipleObjective));
            }
        }

        [Fact]
        public void EveryMultiObjectivePresetImprovesAndReportsTheHypervolume()
        {
            using (TestHost host = new TestHost(2))
            {
                GrasshopperInOut io = Io(host);
                RunEveryPreset(io, true, (trials, sums) =>
                {
                    Assert.True(io.isMultipleObjective && io.isHypervolumeDisplayed);
                    // One value a trial, never decreasing, and rising as the front advances.
                    List<double> volumes = io.hypervolumeValueList;
                    Assert.Equal(trials.Count, volumes.Count);
                    Assert.Equal(volumes.OrderBy(v => v), volumes);
                    Assert.True(volumes.Last() > volumes[0]);
                    // The hypervolume that leads each line is not handed on as a parameter.
                    Assert.All(trials, p => Assert.Equal(2, p.Count));
                    // x comes from the slider range -5 to 5, so every trial the solver proposes
                    // must stay inside it.
                    Assert.All(trials, p => Assert.InRange(p[0], -5m, 5m));
                });
            }
        }

        [Fact]
        public void StartPointAndForeignPreset()
        {
            using (TestHost host = new TestHost(1))
            {
                GrasshopperInOut io = Io(host);
                OptimizationLoop.BolMaxIter = true;
                // Three evaluations are enough, since only the first trial and the return value
                // are checked.
                OptimizationLoop.MaxIter = 3;
                OptimizationLoop.ExpertSettings = "--max_evaluations 3";
                var first = new List<IList<decimal>>();
                Func<IList<decimal>, IList<double>> evaluate = p =>
                {
                    if (p != null)
                        first.Add(p);
                    // The objective is constant, so no solver behaviour depends on where it
                    // searches.
                    return new List<double> { p == null ? double.NaN : 1.0 };
                };
                // CMA-ES starts at the current slider values (x = 3, y = 8).
                Assert.True(new CMAES(io.GetNormalizedSliderValues()).RunSolver(io.Variables, evaluate, "CMA-ES ( evolutionary )", io.ComponentFolder, io.DocumentPath, io));
                Assert.Equal(new[] { 3m, 8m }, first[0]);
                // These two calls pass a preset name that belongs to a different solver, and the
                // test expects each solver to return false.
                Assert.False(new RBFOpt().RunSolver(io.Variables, evaluate, "CMA-ES ( evolutionary )", io.ComponentFolder, io.DocumentPath, io));
                Assert.False(new PygmoMOO().RunSolver(io.Variables, evaluate, "RBFOpt ( fast and good )", io.ComponentFolder, io.DocumentPath, io));
            }
        }
    }
}
