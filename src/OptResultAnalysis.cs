using System.Collections.Generic;
using System.Linq;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Ranks multi-objective points by Pareto front and gives each its objective volume.
    /// </summary>
    internal class OptResultAnalysis
    {
        /// <summary>
        /// Pareto rank of point i: 1 for the non-dominated points, 2 for those dominated only by
        /// rank 1, and so on.
        /// </summary>
        public List<int> Ranks { get; } = new List<int>();

        /// <summary>
        /// Objective volume of point i (Hypervolume.BuildObjectiveVolume).
        /// </summary>
        public List<double> Volumes { get; } = new List<double>();

        public bool GetMOOResultAnalysisResults(IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> points, bool maximize, string componentFolder)
        {
            Ranks.Clear();
            Volumes.Clear();
            // The copy keeps the caller's lists apart from the negation and the appended volume.
            List<KeyValuePair<IList<decimal>, IList<double>>> copy = DeepCopyUtility.deepCopyMultipleObjective(points).ToList();
            if (copy.Count == 0 || copy.Count != points.Count())
                return false;
            int objectiveCount = copy[0].Value.Count;
            if (objectiveCount == 0 || copy.Any(p => p.Value.Count != objectiveCount))
                return false;

            // Both the ranking and the volume minimize, so maximized objectives are negated.
            if (maximize)
            {
                foreach (var point in copy)
                    for (int i = 0; i < objectiveCount; i++)
                        point.Value[i] = -point.Value[i];
            }

            int[] ranks = new int[copy.Count];
            for (int rank = 1; ranks.Contains(0); rank++)
            {
                List<int> front = Enumerable.Range(0, copy.Count)
                    .Where(i => ranks[i] == 0 && !Enumerable.Range(0, copy.Count).Any(j => ranks[j] == 0 && Dominates(copy[j].Value, copy[i].Value)))
                    .ToList();
                foreach (int i in front)
                    ranks[i] = rank;
            }
            Ranks.AddRange(ranks);
            Volumes.AddRange(Hypervolume.BuildObjectiveVolume(copy, objectiveCount).Select(p => p.Value[objectiveCount]));
            return true;
        }

        private static bool Dominates(IList<double> a, IList<double> b)
        {
            return a.Zip(b, (x, y) => x <= y).All(t => t) && a.Zip(b, (x, y) => x < y).Any(t => t);
        }
    }
}
