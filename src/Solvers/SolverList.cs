/*
 * Builds the fixed solver roster and filters it by objective count, exposing presets, solvers and
 * default parameters through a shared index. Each call constructs fresh solver instances.
 */
using System.Collections.Generic;
using System.Linq;

namespace Opossum2_0_Proto_A.Solvers
{
    static class SolverList
    {
        /// <summary>
        /// The order here fixes every index below, and only CMAES receives the slider values.
        /// </summary>
        static IEnumerable<ISolver> GetSolverList(IEnumerable<decimal> sliderValues)
        {
            return new List<ISolver>
            {
                new RBFOpt(),
                new CMAES(sliderValues),
                new RBFMOpt(),
                new PygmoMOO(),
            };
        }

        /// <summary>
        /// Yields one entry per matching solver, not per preset, so its positions follow solvers
        /// rather than presets.
        /// </summary>
        static List<string> GetDefaultCommandLineParameters(bool boolMultiobjective)
        {
            var commandLineParameters = new List<string>();
            foreach (var solver in GetSolverList(null))
            {
                if (solver.IsMultiObjective() == boolMultiobjective)
                {
                    commandLineParameters.Add(solver.GetDefaultCommandLineParameters());
                }
            }
            return commandLineParameters;
        }

        public static List<string> GetPresetNames(bool boolMultiobjective)
        {
            var presetNames = new List<string>();
            foreach (var solver in GetSolverList(null))
            {
                if (solver.IsMultiObjective() == boolMultiobjective)
                {
                    presetNames.AddRange(solver.GetPresetNames());
                }
            }
            return presetNames;
        }

        /// <summary>
        /// Repeats each solver once per preset name so positions line up with GetPresetNames: with
        /// presets a1,a2 for A and b1 for B, the list is A,A,B and index 2 gives B.
        /// </summary>
        static List<ISolver> PresetSolvers(bool boolMultiobjective, decimal[] sliderValues = null)
        {
            var result = new List<ISolver>();
            foreach (var solver in GetSolverList(sliderValues))
            {
                if (solver.IsMultiObjective() == boolMultiobjective)
                {
                    result.AddRange(solver.GetPresetNames().Select(preset => solver));
                }
            }
            return result;
        }

        public static string GetPresetByIndex(bool boolMultiobjective, int index)
        {
            // An index outside the list throws ArgumentOutOfRangeException from the List indexer.
            return GetPresetNames(boolMultiobjective)[index];
        }

        public static ISolver GetSolverByIndex(bool boolMultiobjective, int index, decimal[] sliderValues = null)
        {
            return PresetSolvers(boolMultiobjective, sliderValues)[index];
        }

        public static string GetDefaultCommandLineParametersByIndex(bool boolMultiobjective, int index)
        {
            // Built without slider values, since only the parameters string is read.
            return PresetSolvers(boolMultiobjective)[index].GetDefaultCommandLineParameters();
        }
    }
}
