/*
 * Contract for optimizer backends; RunSolver receives the variables and a callback that maps
 * decimal inputs to double objective values.
 */
using System.Collections.Generic;

namespace Opossum2_0_Proto_A
{
    interface ISolver
    {
        /// <summary>
        /// Splits solvers into single- and multi-objective groups when presets are listed.
        /// </summary>
        bool IsMultiObjective();
        bool RunSolver(
            List<Variable> variables,
            System.Func<IList<decimal>, IList<double>> evaluate,
            string preset,
            string installFolder,
            string documentPath,
            GrasshopperInOut input_GH_IO);
        string GetErrorMessage();
        IEnumerable<string> GetPresetNames();
        string GetDefaultCommandLineParameters();
    }
}
