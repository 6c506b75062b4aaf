/*
 * Drives an optimization on a BackgroundWorker thread: RunOptimizationLoopMultiple checks the
 * component's variables, objectives and simulators, then calls RunOptimizationLoop once per run
 * and keeps the best result. RunOptimizationLoop picks a solver and preset by index, opens
 * optional logs and hands the solver EvaluateFunction as its callback. Each callback reports the
 * parameters through ReportProgress, spins until the optimization window marks the request
 * processed, reads the objectives, records the point and checks the stop criteria. The per-run
 * counters, best value and stopwatches are static fields reset at the start of each run, and a
 * single NaN returned to the solver tells it to stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Opossum2_0_Proto_A.Solvers;

namespace Opossum2_0_Proto_A
{
    internal static class OptimizationLoop
    {
        /// <summary>
        /// Static settings read here and by RBFOpt, so they must be set before the worker starts;
        /// when maximizing, best values start at negative infinity and objectives go to the solver
        /// negated.
        /// </summary>
        public static bool BolMaximize;
        public static bool BolMaxIter;
        public static int MaxIter;
        /// <summary>
        /// Evaluation cap RBFOpt passes to the solver when BolMaxIter is off; with it on, MaxIter
        /// is used instead.
        /// </summary>
        public static int MaxIterMax;
        public static bool BolMaxIterNoProgress;
        public static int MaxIterNoProgress;
        public static bool BolMaxDuration;
        /// <summary>
        /// In seconds, compared against the total stopwatch of the run.
        /// </summary>
        public static double MaxDuration;
        public static bool BolRuns;
        public static int Runs;
        public static int PresetIndex;
        public static bool BolUseExpertSettings = true;
        public static bool BolRandomize = true;
        /// <summary>
        /// Extra solver options appended to the RBFOpt command line; when BolUseExpertSettings is
        /// set, the numbers after --max_iterations and --max_evaluations are overwritten with the
        /// evaluation cap.
        /// </summary>
        public static string ExpertSettings;
        public static bool BolLog;
        public static string LogName;

        public static OptimizationComponent _component;

        /// <summary>
        /// Accepted evaluations in the current run; stopped or rejected calls are not counted.
        /// </summary>
        public static int iterations = 0;
        /// <summary>
        /// Evaluations since, and including, the last improvement of the single-objective best
        /// value.
        /// </summary>
        static int _iterationsCurrentBest = 0;
        static double _bestValue = 0;
        static IList<decimal> _bestParams;

        static OptimizationResult.ResultType _resultType = OptimizationResult.ResultType.Unknown;
        static Log _log;
        static BenchmarkLog _benchmarkLog;

        private static Stopwatch _stopwatchTotal;
        private static Stopwatch _stopwatchLoop;

        static double _stopwatchPreviousMilliseconds = 0;
        static double _updateElapsed = 0;
        /// <summary>
        /// Milliseconds that must pass between throttled progress reports to the window.
        /// </summary>
        static double _updateFrequency = 100;
        /// <summary>
        /// Best value after each accepted evaluation, sent whole to the window as progress.
        /// </summary>
        static readonly List<double> BestValues = new List<double>();


        private static BackgroundWorker _worker;

        /// <summary>
        /// Every accepted parameter set with its objectives as Grasshopper gave them, before any
        /// negation; cleared only in RunOptimizationLoopMultiple, so it gathers points from all
        /// runs.
        /// </summary>
        public static Dictionary<IList<decimal>, IList<double>> SimulatedPoints = new Dictionary<IList<decimal>, IList<double>>();

        public static void RunOptimizationLoopMultiple(object sender, DoWorkEventArgs e)
        {
            // Numbers built into the solver command line and written to it on this thread are then
            // formatted culture-independently, with '.' as decimal point.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // declarations
            string logName = LogName;
            // Starts at the worst value for the direction, so the first finished run replaces it.
            OptimizationResult overallBestResult = new OptimizationResult(BolMaximize ? double.NegativeInfinity : double.PositiveInfinity, new List<decimal>(), 0, OptimizationResult.ResultType.Unknown);
            SimulatedPoints.Clear();

            // EvaluateFunction later uses this same field to report progress and check
            // cancellation.
            _worker = sender as BackgroundWorker;
            _component = (OptimizationComponent)e.Argument;

            // error message and return
            if (_component == null)
            {
                MessageBox.Show("Opossum Component not set to an object", "Opossum Error");
                return;
            }

            _component.GhInOut_Instantiate();

            // error message and return
            if (!_component.GhInOut.SetInputs() || !_component.GhInOut.SetOutput())
            {
                // error message and return
                MessageBox.Show("Getting Variables and/or Objective failed", "Opossum Error");
                return;
            }

            if (!_component.GhInOut.SetSimulators())
            {
                // error message and return
                MessageBox.Show("Getting Simulator Component(s) failed", "Opossum Error");
                return;
            }

            // prepare to run optimization n times
            int j;

            // actual loop
            for (j = 0; j < Runs; j++)
            {
                // stop if BackgroundWorker signals
                if (null == _worker || _worker.CancellationPending)
                {
                    // Breaking here or on a null result leaves j equal to the number of runs that
                    // finished, which the closing message reports.
                    break;
                }

                if (BolLog)
                {
                    // When logging, each run restarts from the base name saved above, so with
                    // BolRuns set the second run writes to base_2.
                    LogName = logName;
                }

                if (BolRuns)
                {
                    LogName += $"_{j + 1}";
                }

                // One full solver session; the static per-run state is reset inside.
                OptimizationResult result = RunOptimizationLoop(_worker, PresetIndex);

                // null when BackgroundWorker encountered Cancellation
                if (null == result)
                {
                    // A null result comes from cancellation or a solver that failed to start, and
                    // ends all remaining runs.
                    break;
                }

                // In multi-objective mode with hypervolume shown, the run value is the
                // hypervolume, and a larger one is always better whatever BolMaximize says; the
                // first run replaces the starting value.
                bool hypervolumeRun = _component.GhInOut.isMultipleObjective && _component.GhInOut.isHypervolumeDisplayed;
                if ((!hypervolumeRun && !BolMaximize && result.Value < overallBestResult.Value) || //Minimize
                    (!hypervolumeRun && BolMaximize && result.Value > overallBestResult.Value) || //Maximize
                    (hypervolumeRun && (j == 0 || result.Value > overallBestResult.Value))) // MO
                {
                    overallBestResult = result;
                }

                // Sleep for 1 sec after each run
                Thread.Sleep(1000);
            }

            // return if no parameters available with objective evalution OUTCOMES
            if (SimulatedPoints.Count == 0)
            {
                // In that case no result message is shown and CancelAsync is not called.
                return;
            }

            // save deep copy of the simulated parameters with their objective values
            _component.Points = DeepCopyUtility.deepCopyMultipleObjective(SimulatedPoints);

            _component.resultSerializationStatus = ResultSerializationStatus.ResultObtainedFromOptimizer;

            // A single run shows the full result text; with several runs only the count and
            // overall best value are shown.
            if (!BolRuns)
            {
                MessageBox.Show(Log.GetResultString(overallBestResult, MaxIter, MaxIterNoProgress, MaxDuration, _component.GhInOut),
                    "Opossum Result", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
            else
            {
                MessageBox.Show(
                    $"Finished {j} runs" + Environment.NewLine +
                    $"Overall best value {overallBestResult.Value}",
                    "Opossum Result", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }

            // Leaves CancellationPending set once the results have been shown.
            _worker?.CancelAsync();
        }

        /// <summary>
        ///     <see cref="RunOptimizationLoopMultiple"/>
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="presetIndex"></param>
        /// <returns></returns>
        private static OptimizationResult RunOptimizationLoop(BackgroundWorker worker, int presetIndex)
        {
            // The fields are static and shared with EvaluateFunction, so every run must reset them
            // before the solver starts calling back.
            iterations = 0;
            _iterationsCurrentBest = 0;
            _bestValue = BolMaximize ? double.NegativeInfinity : double.PositiveInfinity;
            _bestParams = new List<decimal>();

            _resultType = OptimizationResult.ResultType.Unknown;

            // Hypervolume tracking starts at zero each run; RBFOpt raises the maximum and lowers
            // the minimum as the solver reports values.
            _component.GhInOut.hypervolumeValueList = new List<double>();
            _component.GhInOut.hypervolumeValue = 0;
            _component.GhInOut.hypervolumeMinValue = 0;
            _component.GhInOut.hypervolumeMaxValue = 0;

            List<Variable> variables = _component.GhInOut.Variables;

            _stopwatchTotal = Stopwatch.StartNew();
            _stopwatchLoop = Stopwatch.StartNew();

            // start Total here, to also include error messages about File etc.
            _stopwatchTotal.Start();
            _updateElapsed = 0; //Stopwatch
            // With the mark at 100 ms, the first throttled report needs over 200 ms of total time:
            // at 250 ms, 250 - 100 = 150 exceeds 100.
            _stopwatchPreviousMilliseconds = _updateFrequency;
            BestValues.Clear();

            // if Opossum is stopped before the solver starts, return null
            if (worker.CancellationPending)
            {
                return null;
            }

            // RBFOpt's RunSolver returns false for a preset name not in its own table.
            string preset = SolverList.GetPresetByIndex(_component.GhInOut.IsMultiObjective, presetIndex);
            ISolver solver = SolverList.GetSolverByIndex(
                _component.GhInOut.IsMultiObjective,
                PresetIndex,
                _component.GhInOut.GetNormalizedSliderValues()
            );

            // Both logs go to the GhInOut file folder under the current LogName, as .txt and .log.
            _benchmarkLog = BolLog
                ? new BenchmarkLog(_component.GhInOut.FileFolder + @"\" + LogName + ".txt")
                : null;
            _log = BolLog
                ? new Log(_component.GhInOut.FileFolder + @"\" + LogName + ".log")
                : null;

            _log?.LogSettings(preset);

            // Blocks until the solver session ends; EvaluateFunction runs once per point and may
            // record a stop reason in _resultType before returning NaN.
            if (!solver.RunSolver(variables, EvaluateFunction, preset,
                    _component.GhInOut.ComponentFolder, _component.GhInOut.DocumentPath, _component.GhInOut))
            {
                ErrorMessage.ShowError("Solver " + preset + " could not be started!", false);
                // Returning null also makes RunOptimizationLoopMultiple stop all further runs.
                return null;
            }

            // Cancellation takes precedence over any stop reason EvaluateFunction recorded.
            if (worker.CancellationPending)
            {
                _resultType = OptimizationResult.ResultType.UserStopped;
            }
            else if (_resultType == OptimizationResult.ResultType.SolverStopped || _resultType == OptimizationResult.ResultType.Unknown)
            {
                // read error message after solver is finished. Error would block process by filling it completely if it was not read

                string error = solver.GetErrorMessage();
                // Reached only when the solver ended on its own or without a recorded reason; runs
                // ended by a limit skip the error check.
                if (!string.IsNullOrEmpty(error))
                {
                    ErrorMessage.ShowError(error, !BolRuns);  // show error without asking if runs are active
                }
            }


            _stopwatchLoop.Stop();
            _stopwatchTotal.Stop();


            if (_component.GhInOut.isMultipleObjective && _component.GhInOut.isHypervolumeDisplayed)
            {
                // EvaluateFunction tracks a best value only for single objectives, so here the
                // reported value is the largest hypervolume seen.
                _bestValue = _component.GhInOut.hypervolumeMaxValue;
            }

            // Parameters stay empty unless a single-objective evaluation beat the start value.
            OptimizationResult result = new OptimizationResult(_bestValue, _bestParams, iterations, _resultType);
            _log?.LogResult(result, _stopwatchTotal, MaxIter, MaxIterNoProgress, MaxDuration, _component.GhInOut);
            _benchmarkLog?.CloseLog();

            return result;
        }

        /// <summary>
        /// Called by the solver once per point; returns the objectives, negated when maximizing, or
        /// a single NaN to ask the solver to stop. A null argument means the solver has ended.
        /// </summary>
        public static IList<double> EvaluateFunction(IList<decimal> parameters)
        {
            // Logged before the null check, so the closing call of a run is logged too.
            _log?.LogIteration(iterations + 1);

            // stop if solver returns null
            if (parameters == null)
            {
                _resultType = OptimizationResult.ResultType.SolverStopped;
                return new List<double> { double.NaN };
            }

            // Time since the last progress report, checked against _updateFrequency once the point
            // is accepted.
            _updateElapsed = _stopwatchTotal.ElapsedMilliseconds - _stopwatchPreviousMilliseconds;

            // The loop stopwatch now holds the time since the previous call returned, spent in the
            // solver; it then restarts to time the Grasshopper evaluation.
            _log?.LogParameters(string.Join(",", parameters), _stopwatchLoop);
            _stopwatchLoop.Reset();
            _stopwatchLoop.Start();

            // if Opossum is stopped during optimization, return empty List to make Solver stop
            if (_worker.CancellationPending)
            {
                return new List<double> { double.NaN };
            }

            // Set before reporting, so a RequestProcessed left from the previous point can't end
            // the wait below early.
            _component.OptimizationWindow.GrasshopperStatus = OptimizationWindow.GrasshopperStates.RequestSent;
            // Hands the parameters to the worker's ProgressChanged handler.
            _worker.ReportProgress(0, parameters);

            // Spins without sleeping until the window sets RequestProcessed, holding this thread
            // and the solver.
            while (true)
            {
                if (_component.OptimizationWindow.GrasshopperStatus == OptimizationWindow.GrasshopperStates.RequestProcessed)
                {
                    break;
                }
            }

            IList<double> objectives = _component.GhInOut.GetObjectiveValues();

            //Used to resend a request if there is no solution or it contains NaN (timeout when running optimization)
            if (objectives == null || objectives.Contains(double.NaN))
            {
                // if Opossum is stopped during optimization, return empty List to make Solver stop
                if (_worker.CancellationPending)
                {
                    return new List<double> { double.NaN };
                }


                // try again WHILE loop
                _component.OptimizationWindow.GrasshopperStatus = OptimizationWindow.GrasshopperStates.RequestSent;
                _worker.ReportProgress(0, parameters);

                while (true)
                {
                    if (_component.OptimizationWindow.GrasshopperStatus == OptimizationWindow.GrasshopperStates.RequestProcessed)
                    {
                        break;
                    }
                }

                objectives = _component.GhInOut.GetObjectiveValues();
            }

            //If Opossum user objectives contain null values or solution still contain NaN (timeout when running optimization), reject solution and iteration
            if ((objectives == null) || (objectives.Count == 0) || (objectives.Contains(double.NaN)))
            {
                // After the single retry, a missing, empty or NaN result ends the run as
                // OpossumStopped and the point is not stored.
                _resultType = OptimizationResult.ResultType.OpossumStopped;
                return new List<double> { double.NaN };
            }


            _stopwatchLoop.Stop();

            _benchmarkLog?.LogLoggerLine(_component.GhInOut.DocumentName, parameters, objectives);

            // Stored before negation, so the points keep the user's own sign.
            SimulatedPoints.Add(parameters, objectives);

            if (!_component.GhInOut.IsMultiObjective)
            {
                // Strict comparison, so the earliest of equal values keeps its parameters.
                if ((!BolMaximize && objectives[0] < _bestValue) || //Minimize
                    (BolMaximize && objectives[0] > _bestValue)) //Maximize
                {
                    _bestValue = objectives[0];
                    _bestParams = parameters;
                    // Set to 0 here and raised to 1 below, so the counter includes the improving
                    // evaluation.
                    _iterationsCurrentBest = 0;
                }
            }


            BestValues.Add(_bestValue);



            iterations++;
            _iterationsCurrentBest++;

            // report progress to optimization window
            if (_updateElapsed > _updateFrequency)
            {
                // With the mark at 200 ms, a call at 350 ms gives 150 and reports, moving the mark
                // to 350.
                _worker.ReportProgress(100, BestValues);
                _updateElapsed = 0;
                _stopwatchPreviousMilliseconds = _stopwatchTotal.ElapsedMilliseconds;
            }

            _log?.LogCurrentBest(_bestParams, _bestValue, _stopwatchTotal, _iterationsCurrentBest);

            // let the optimization stop if...
            if (BolMaxIterNoProgress && _iterationsCurrentBest >= MaxIterNoProgress)
            {
                // stop if maximum number of iterations with no progress is exceeded
                _worker.ReportProgress(100, BestValues);
                // With MaxIterNoProgress 3, an improvement at evaluation 10 sets the counter to 1
                // and evaluation 12 brings it to 3. In multi-objective mode nothing resets it, so
                // it counts every evaluation. The stored point's objectives are not sent to the
                // solver.
                _resultType = OptimizationResult.ResultType.NoImprovement;
                return new List<double> { double.NaN };

            }
            if (BolMaxIter && iterations >= MaxIter)
            {
                // stop if maximum number of iterations is exceeded
                _worker.ReportProgress(100, BestValues);
                // Checked after the no-progress limit, so when both are reached on one evaluation
                // the result is NoImprovement.
                _resultType = OptimizationResult.ResultType.MaximumEvals;
                return new List<double> { double.NaN };
            }
            if (BolMaxDuration)
            {
                // stop if maximum time is exceeded

                if (_stopwatchTotal.Elapsed.TotalSeconds >= MaxDuration)
                {
                    _worker.ReportProgress(100, BestValues);
                    // The total stopwatch includes solver start-up.
                    _resultType = OptimizationResult.ResultType.MaximumTime;
                    return new List<double> { double.NaN };
                }
            }

            // Restarts so the next call logs the solver's time between points.
            _stopwatchLoop.Reset();
            _stopwatchLoop.Start();

            // negate outputs when maximizing (Mopossum and RBFOpt actually minimize).
            List<double> eval = new List<double>();

            foreach (double val in objectives)
            {
                if (BolMaximize)
                {
                    eval.Add(-val);
                }
                else
                {
                    eval.Add(val);
                }

            }

            return eval;
        }
    }

    /// <summary>
    /// Immutable outcome of one run: best value, the parameters that gave it, accepted evaluations
    /// and why it ended.
    /// </summary>
    internal class OptimizationResult
    {
        public readonly double Value;
        public readonly IList<decimal> Parameters;
        public readonly int Iterations;
        public readonly ResultType Type;

        public OptimizationResult(double value, IList<decimal> parameters, int iterations, ResultType type)
        {
            Value = value;
            Parameters = parameters;
            Type = type;
            Iterations = iterations;
        }

        public enum ResultType
        {
            /// <summary>
            /// The solver ended without any reason below being recorded.
            /// </summary>
            Unknown,
            /// <summary>
            /// Cancellation was pending after the solver returned.
            /// </summary>
            UserStopped,
            /// <summary>
            /// The solver passed null parameters to EvaluateFunction.
            /// </summary>
            SolverStopped,
            /// <summary>
            /// Objectives were still missing, empty or NaN after one retry.
            /// </summary>
            OpossumStopped,
            NoImprovement,
            MaximumEvals,
            MaximumTime
        }
    }
}
