/*
 * Appends a plain-text run log to one file. There is a line for the settings, one per iteration,
 * the parameters of each trial with the solver time, each new best and the final result. The
 * static GetResultString also builds the multi-line result message. LogResult flattens that
 * message into a single line with the total time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Run log: each instance method writes its line to the file the Log was made for.
    /// </summary>
    internal class Log
    {
        private readonly string _path;

        public Log(string path)
        {
            _path = path;
        }

        private void Write(string line)
        {
            // Each call opens, appends to and closes the file, creating it if missing. Lines from
            // earlier runs therefore stay and nothing has to be closed.
            File.AppendAllText(_path, line + Environment.NewLine);
        }

        public void LogSettings(string preset)
        {
            // Records OptimizationLoop's static ExpertSettings as they stand at the time of the
            // call.
            Write("Preset: " + preset + "; settings: " + OptimizationLoop.ExpertSettings);
        }

        public void LogResult(OptimizationResult result, Stopwatch stopwatch, int maxIter, int maxIterNoProgress, double maxDuration, GrasshopperInOut ghInOut)
        {
            // The message's line breaks become "; ", so one result stays on one log line, for
            // example "No improvement in 50 iterations.; Best value: 2; Iterations: 120; Best
            // parameters: ...; total 5300 ms".
            Write(GetResultString(result, maxIter, maxIterNoProgress, maxDuration, ghInOut).Replace(Environment.NewLine, "; ") +
                  $"; total {stopwatch.ElapsedMilliseconds} ms");
        }

        public void LogIteration(int iteration)
        {
            Write("Iteration " + iteration);
        }

        public void LogParameters(string parameters, Stopwatch stopwatch)
        {
            Write($"Parameters {parameters}; solver {stopwatch.ElapsedMilliseconds} ms");
        }

        public void LogCurrentBest(IList<decimal> parameters, double value, Stopwatch stopwatch, int iterationsCurrentBest)
        {
            Write($"Best {value} at {Parsing.Decimals2String(parameters)}; {iterationsCurrentBest} iterations since; {stopwatch.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// The result message: why the run stopped, the best value, the iterations and the best
        /// parameters.
        /// </summary>
        public static string GetResultString(OptimizationResult result, int maxIter, int maxIterNoProgress, double maxDuration, GrasshopperInOut ghInOut)
        {
            // Each stop reason names the limit that applies to it from the arguments, so the
            // caller must pass the limits used by the run.
            string reason;
            switch (result.Type)
            {
                case OptimizationResult.ResultType.UserStopped:
                    reason = "Stopped by the user.";
                    break;
                case OptimizationResult.ResultType.SolverStopped:
                    reason = "The solver ended the optimization.";
                    break;
                case OptimizationResult.ResultType.OpossumStopped:
                    reason = "Stopped: an objective returned no value.";
                    break;
                case OptimizationResult.ResultType.NoImprovement:
                    reason = $"No improvement in {maxIterNoProgress} iterations.";
                    break;
                case OptimizationResult.ResultType.MaximumEvals:
                    reason = $"Reached the maximum of {maxIter} iterations.";
                    break;
                case OptimizationResult.ResultType.MaximumTime:
                    reason = $"Reached the maximum duration of {maxDuration} seconds.";
                    break;
                default:
                    reason = "The optimization ended for an unknown reason.";
                    break;
            }
            // The label reads "Best hypervolume" only when a GrasshopperInOut is given and both
            // its multi-objective and hypervolume flags are set. A null ghInOut gives "Best
            // value".
            bool hypervolume = ghInOut != null && ghInOut.isMultipleObjective && ghInOut.isHypervolumeDisplayed;
            return reason + Environment.NewLine +
                   (hypervolume ? "Best hypervolume: " : "Best value: ") + result.Value + Environment.NewLine +
                   "Iterations: " + result.Iterations + Environment.NewLine +
                   "Best parameters: " + Parsing.Decimals2String(result.Parameters);
        }
    }
}
