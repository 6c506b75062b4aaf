using System;
using System.Collections.Generic;
using System.Linq;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Single-objective CMA-ES run by the solver program, starting from the current slider values.
    /// </summary>
    public class CMAES : RBFOpt
    {
        private readonly IEnumerable<decimal> _sliderValues;

        /// <param name="sliderValues">Normalized slider values for the start point; null when only presets are listed.</param>
        public CMAES(IEnumerable<decimal> sliderValues)
            : base("CMA-ES ( evolutionary )", "--algorithm CMAES")
        {
            _sliderValues = sliderValues;
        }

        public override string GetDefaultCommandLineParameters()
        {
            return
                "--max_evaluations 10000" + Environment.NewLine +
                "--sigma0 0.25";
        }

        protected override string AlgorithmArguments(bool multiObjective)
        {
            return _sliderValues == null ? "CMAES" : "CMAES --x0 " + Parsing.Decimals2String(_sliderValues.ToList());
        }
    }
}
