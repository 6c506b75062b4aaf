/*
 * Runs an external mopossum process as an ISolver: RunSolver builds its command line from the
 * variable bounds, objective count, preset and expert settings, starts it with redirected streams
 * and loops in lockstep. Each pass reads the next all-numeric output line through
 * GetVariableValues, passes it to the evaluate callback and writes the comma-joined objectives
 * back on standard input. The loop ends when the callback returns null, an empty list or NaN.
 * Standard error is drained asynchronously from the start and collected by GetErrorMessage after
 * the session. Derived classes can swap the preset and the algorithm word on the command line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Opossum2_0_Proto_A
{
     public class RBFOpt : ISolver
    {
        /// <summary>
        /// Preset name to solver options; RunSolver accepts only a preset that is a key here.
        /// </summary>
        private readonly Dictionary<string, Settings> _settings = new Dictionary<string, Settings>
            {
                {"RBFOpt ( fast and good )", new Settings("--algorithm MSRSM --global_search_method genetic", true)},
            };
        private Process _process;
        private StreamReader _reader;
        private StreamWriter _writer;
        /// <summary>
        /// Pending read of the whole standard error stream, started with the process.
        /// </summary>
        private Task<string> _error;

        public RBFOpt()
        {
        }

        /// <summary>
        /// Lets a derived solver run the same solver program under its own preset.
        /// </summary>
        protected RBFOpt(string preset, string settings)
        {
            // Replaces the default table with the single given preset, always randomized.
            _settings = new Dictionary<string, Settings> { { preset, new Settings(settings, true) } };
        }

        /// <summary>
        /// Checks if a solver is able to cope EvaluateFunction returns IList<double>  
        /// </summary>
        /// <returns></returns>
        public virtual bool IsMultiObjective()
        {
            return false;
        }

        public IEnumerable<string> GetPresetNames()
        {
            // A copy, so callers can't alter the preset table.
            return new List<string>(_settings.Keys);
        }

        public virtual string GetDefaultCommandLineParameters()
        {
            // One option per line; RunSolver overwrites the numbers after --max_iterations and
            // --max_evaluations when expert settings are in use.
            return
                "--max_iterations 10000" + Environment.NewLine +
                "--max_evaluations 10000" + Environment.NewLine +
                "--do_local_search True" + Environment.NewLine +
                "--max_cycles 2000";
        }

        #region Methods

        /// <summary>
        /// Needs the process started by RunSolver; returns the next point, or null once the process
        /// has exited.
        /// </summary>
        public IList<decimal> GetVariableValues(GrasshopperInOut input_GH_IO)
        {
            while (!_process.HasExited)
            {

                // At end of stream ReadLine gives null, which is skipped until HasExited ends the
                // loop.
                string s = _reader.ReadLine();  //read a line from the console output of mopossum

                // Accepted only if removing every number with an optional trailing comma leaves
                // nothing: "0.5,3,-1.2e-3" passes, a line with words or spaces is skipped.
                if ((!string.IsNullOrEmpty(s)) && Regex.Replace(s, @"(-?\d+\.?\d*([Ee]\+?\-?\d+)?,?\r?\n?)", "").Length == 0)    //if the string from the stream is exclusively digits and eventually needed characters
                {
                    if (s.StartsWith("Summary:"))
                    {
                        return null;
                    }
                    IList<decimal> parameters = ParseVariableValueString(s);

                    // set Values for Multiobjective optimization VISUALIZATION Hypervolume 1,2,3...
                    int numberHypervolumeValues = input_GH_IO.hypervolumeValueList.Count;

                    if (input_GH_IO.isMultipleObjective && input_GH_IO.isHypervolumeDisplayed && (parameters != null) && (parameters.Count > 0))
                    {
                        // The first value of the line is the hypervolume: "0.8,1,2" gives
                        // hypervolume 0.8 and variables 1 and 2.
                        input_GH_IO.hypervolumeValue = (double)parameters[0];

                        //hypervolume max
                        if (input_GH_IO.hypervolumeValue >= input_GH_IO.hypervolumeMaxValue)
                        {
                            // The maximum starts each run at 0, so the first non-negative value
                            // lands here.
                            input_GH_IO.hypervolumeMaxValue = input_GH_IO.hypervolumeValue;
                            input_GH_IO.hypervolumeValueList.Add((double)parameters[0]);
                        }
                        //hypervolume min
                        else if (input_GH_IO.hypervolumeValue < input_GH_IO.hypervolumeMinValue)
                        {
                            // The minimum also starts at 0, so this needs a negative value; values
                            // between minimum and maximum append nothing.
                            input_GH_IO.hypervolumeMinValue = input_GH_IO.hypervolumeValue;
                            if (input_GH_IO.hypervolumeValueList.Count == 0)
                            {
                                input_GH_IO.hypervolumeValueList.Add(0);
                            }
                            else
                            {
                                input_GH_IO.hypervolumeValueList.Add(input_GH_IO.hypervolumeValueList[ numberHypervolumeValues - 1 ]);
                            }
                        }
                        // The hypervolume is no parameter: only the variable values are handed on.
                        parameters.RemoveAt(0);
                    }

                    return parameters;
                }
            }

            return null;
        }

        private static IList<decimal> ParseVariableValueString(string parameterString)
        {
            // Splits on commas only; Parsing.ParseDecimals does the conversion.
            return Parsing.ParseDecimals(parameterString.Split(','));
        }

        private static string PrepareVariableString(ICollection<Variable> variables)
        {
            // Value for --param, ';'-separated: count, then lower bound, upper bound and integer
            // flag per variable. Variables 0 to 10 continuous and 1 to 5 integer give
            // "2;0;10;0;1;5;1".
            string ret = variables.Count.ToString();
            foreach (Variable v in variables)
            {
                int isInteger = v.Integer ? 1 : 0;
                ret += ";" + string.Join(";", v.LowerB, v.UpperB, isInteger);
            }

            return ret;
        }

        #endregion

        public string GetErrorMessage()
        {
            try
            {
                // Stderr is read from the start of the run, so the solver never blocks on a full
                // pipe; its end comes when the solver closes it.
                return _error.Result;
            }
            catch
            {
                return "";
            }
        }

        public bool RunSolver(List<Variable> variables, Func<IList<decimal>, IList<double>> evaluate, string preset, string installFolder, string documentPath,GrasshopperInOut input_GH_IO)
        {
            if (!_settings.ContainsKey(preset))
            {
                return false;
            }
            Settings settings = _settings[preset];

            // Used when the preset does not ask for randomizing.
            string seed = "937627691";
            // random nine-digit seed
            if (settings.Randomize)
            {

                Random random = new Random();
                // The upper bound is exclusive, so the seed is 100000000 to 999999999.
                int r = random.Next(100000000, 1000000000);
                seed = r.ToString();
            }

            int maxEvals = OptimizationLoop.BolMaxIter ? OptimizationLoop.MaxIter : OptimizationLoop.MaxIterMax;

            // Replace the max_evaluations and max_iterations in ExpertSettings with the actual values
            var optimStr = OptimizationLoop.ExpertSettings;
            // The expert string is appended either way; only this replacement depends on the flag.
            // "--max_iterations 10000" with a cap of 200 becomes "--max_iterations 200".
            if (OptimizationLoop.BolUseExpertSettings)
            {
                var regEx = new Regex(@"(?<=--max_iterations |--max_evaluations )\d+");
                optimStr = regEx.Replace(optimStr, maxEvals.ToString());
            }

            string mopossumPath = installFolder + @"\Solvers\mopossum.exe";
            // Quotes are removed only for the existence check; the path is used as given.
            if (!File.Exists(mopossumPath.Replace("\"", "")))
            {
                MessageBox.Show("Can't find mopossum at " + mopossumPath, "Mopossum Error");
                return false;
            }


            string arguments = "--param " + PrepareVariableString(variables) + " ";


            //SINGLEOBJECTIVE
            if (input_GH_IO.ObjectiveN <= 1)
            {
                // Zero or one objective runs single-objective, with hypervolume off on GhInOut and
                // on the component.
                input_GH_IO.SetIsMultipleObjective(false);
                input_GH_IO.SetIsHypervolumeDisplayed(false);
                input_GH_IO.OptimizationComponent.IsHypervolumeDisplayed = false;
                arguments += AlgorithmArguments(false) + " ";
            }
            //MULTIOBJECTIVE
            else
            {
                input_GH_IO.SetIsMultipleObjective(true);
                input_GH_IO.SetIsHypervolumeDisplayed(true);
                input_GH_IO.OptimizationComponent.IsHypervolumeDisplayed = true; //Update OptimizationComponent
                input_GH_IO.hypervolumeValueList.Clear(); //Clear Hypervolume benchmark in logger
                arguments += $"--objectiveN={input_GH_IO.ObjectiveN}" +
                    " " + AlgorithmArguments(true) + " ";
                if (input_GH_IO.isHypervolumeDisplayed)
                {
                    arguments += "--hyper True" + " ";
                }



            }

            // Adds solver paths from the install folder, the seed, preset options, the expert
            // string, a log in the install folder and a state file saved every 10 steps beside the
            // document, named by ModelName.
            arguments +=
                $"--minlp_solver_path \"{installFolder}\\Solvers\\bonmin.exe\" --nlp_solver_path \"{installFolder}\\Solvers\\ipopt.exe\" --rand_seed {seed} " + $"{settings.RbfOptSettings} {optimStr} " + $"--log \"{installFolder}\\RBFOpt_log.txt\" --save_state_interval 10 " +
            $"--save_state_file \"{Path.GetDirectoryName(documentPath)}\\{GrasshopperInOut.ModelName}\" ";


            ProcessStartInfo processInfo = new ProcessStartInfo
            {
                FileName = mopossumPath,
                Arguments = arguments,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                CreateNoWindow = true,
            };

            Process tempProcess = Process.Start(processInfo);
            if (tempProcess != null)
            {
                _process = tempProcess;
                _writer = _process.StandardInput;
                _reader = _process.StandardOutput;
                _error = _process.StandardError.ReadToEndAsync();
            }
            else
            {
                MessageBox.Show("Opossum could not start the optimization. Try disabling your antivirus", "Opossum Error");
                return false;
            }


            // Disposing the Process object on return releases its handle.
            using (_process)
            {
                while (true)
                {
                    IList<decimal> result = GetVariableValues(input_GH_IO);
                    // A null from GetVariableValues still reaches the callback; OptimizationLoop's
                    // callback answers NaN, which ends the loop.
                    IList<double> obj = evaluate(result);
                    if ((obj == null) || (obj.Count == 0) || (obj.Contains(double.NaN)))
                    {
                        // True for every stop, whether from a limit, cancellation or the solver
                        // ending.
                        return true;
                    }
                    string line = string.Join(",", obj);
                    // One comma-joined line per point, such as "1.5,-2", in the callback's order.
                    _writer.WriteLine(line);

                }
            }
        }

        /// <summary>
        /// The algorithm word the solver program runs, with any arguments of its own.
        /// </summary>
        protected virtual string AlgorithmArguments(bool multiObjective)
        {
            return multiObjective ? "RBFOptWeightedSum" : "RBFOpt";
        }

        /// <summary>
        /// Preset options string with its randomize flag.
        /// </summary>
        private class Settings
        {
            public readonly string RbfOptSettings;
            public readonly bool Randomize;

            public Settings(string settings, bool randomize)
            {
                Randomize = randomize;
                RbfOptSettings = settings;
            }

            public override string ToString()
            {
                return "Randomize " + Randomize + " RbfOptSettings " + RbfOptSettings;
            }
        }

    }
}
