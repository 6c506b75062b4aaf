using System;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Multi-objective evolutionary search (NSGA-II) run by the solver program, reporting the
    /// hypervolume.
    /// </summary>
    public class PygmoMOO : RBFOpt
    {
        public PygmoMOO()
            : base("NSGA-II ( multi-objective, evolutionary )", "--algorithm NSGA2")
        {
        }

        public override bool IsMultiObjective()
        {
            return true;
        }

        public override string GetDefaultCommandLineParameters()
        {
            return
                "--max_evaluations 10000" + Environment.NewLine +
                "--population_size 20";
        }

        protected override string AlgorithmArguments(bool multiObjective)
        {
            return "NSGA2";
        }
    }
}
