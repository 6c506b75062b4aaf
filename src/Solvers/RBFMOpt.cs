using System;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Multi-objective RBF optimization run by the solver program, reporting the hypervolume.
    /// </summary>
    public class RBFMOpt : RBFOpt
    {
        public RBFMOpt()
            : base("RBFMOpt ( multi-objective )", "--algorithm MSRSM")
        {
        }

        public override bool IsMultiObjective()
        {
            return true;
        }

        public override string GetDefaultCommandLineParameters()
        {
            return
                "--max_iterations 10000" + Environment.NewLine +
                "--max_evaluations 10000" + Environment.NewLine +
                "--max_cycles 2000";
        }

        protected override string AlgorithmArguments(bool multiObjective)
        {
            return "RBFMOpt";
        }
    }
}
