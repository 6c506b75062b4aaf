/*
 * Holds one row of the multi-objective results table: the trial parameters, their objective
 * values, the Pareto rank and the hypervolume. All are set once by the constructor, and the arrays
 * are stored as given.
 */
namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// One row of the multi-objective results table.
    /// </summary>
    internal class MOOresult
    {
        public MOOresult(decimal[] parameters, double[] objectives, int paretoRank, double hypervolume)
        {
            Parameters = parameters;
            Objectives = objectives;
            ParetoRank = paretoRank;
            Hypervolume = hypervolume;
        }

        public decimal[] Parameters { get; }
        public double[] Objectives { get; }
        public int ParetoRank { get; }
        public double Hypervolume { get; }
    }
}
