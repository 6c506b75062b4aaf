/*
 * Checks the optimization window's results table and the Pareto analysis behind it. Most tests run
 * a real optimization on a TestHost document through WindowTests.Run and then read the "results"
 * grid as text, column by column. One test builds the table from points that were written to a
 * GH_Chunk and read back, with no run. The analysis test calls OptResultAnalysis directly on five
 * hand-picked two-objective points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Opossum2_0_Proto_A;
using Xunit;

namespace Opossum.Tests
{
    public class ResultsTests
    {
        /// <summary>
        /// Returns the displayed text of one column for each row, in row order. A null cell value
        /// would throw here.
        /// </summary>
        private static List<string> Column(DataGridView grid, int column) =>
            grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[column].Value.ToString()).ToList();

        [Fact]
        public void TableListsEveryTrialAndADoubleClickSetsTheSliders()
        {
            using (TestHost host = new TestHost())
            {
                OptimizationWindow window = WindowTests.OpenWindow(host);
                WindowTests.Run(window, 12);
                // The second run of 12 trials must still leave 12 rows, so a new run replaces the
                // table's rows rather than adding to them.
                WindowTests.Run(window, 12);
                DataGridView grid = WindowTests.Find<DataGridView>(window, "results");
                List<double> objectives = Column(grid, 0).Select(double.Parse).ToList();
                Assert.Equal(12, objectives.Count);
                // In a single-objective minimizing run, the objective column is sorted ascending,
                // with the best trial first.
                Assert.Equal(objectives.OrderBy(v => v), objectives);
                // After a run that fills more rows than the table shows, the next run's columns are
                // still as wide as their cells.
                Assert.All(grid.Columns.Cast<DataGridViewColumn>(), c =>
                    Assert.True(c.Width >= Column(grid, c.Index).Max(text => TextRenderer.MeasureText(text, grid.Font).Width), c.Name));

                // OnCellDoubleClick is protected, so reflection raises it for column 0, row 5, as
                // a double click on the sixth row would.
                typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, 5) });
                // The sliders round to their decimal places.
                IList<decimal> row = Parsing.ParseDecimals(Column(grid, 1)[5].Split(','));
                // x has two decimal places, so its table value is rounded to 2 places before it is
                // compared. y is an integer slider and is compared as parsed.
                Assert.Equal(new[] { Math.Round(row[0], 2), row[1] }, new[] { host.X.Value, host.Y.Value });
            }
        }

        [Fact]
        public void ParetoRanksAndVolumes()
        {
            // When minimizing, (1,4), (2,2) and (4,1) do not dominate one another, so they form
            // rank 1. (3,3) is dominated by (2,2) and takes rank 2. (5,5) is dominated by (3,3)
            // and takes rank 3.
            var points = new Dictionary<IList<decimal>, IList<double>>
            {
                { new List<decimal> { 0 }, new List<double> { 1, 4 } },
                { new List<decimal> { 1 }, new List<double> { 2, 2 } },
                { new List<decimal> { 2 }, new List<double> { 4, 1 } },
                { new List<decimal> { 3 }, new List<double> { 3, 3 } },
                { new List<decimal> { 4 }, new List<double> { 5, 5 } },
            };
            OptResultAnalysis analysis = new OptResultAnalysis();
            Assert.True(analysis.GetMOOResultAnalysisResults(points, false, ""));
            Assert.Equal(new[] { 1, 1, 1, 2, 3 }, analysis.Ranks);
            Assert.Equal(new[] { 0.25, 0.5625, 0.25, 0.25, 0 }, analysis.Volumes);
            // The caller's points keep their two objectives.
            Assert.All(points.Values, v => Assert.Equal(2, v.Count));

            // Maximizing reverses dominance. (5,5) beats every other point and takes rank 1.
            // (1,4), (4,1) and (3,3) form rank 2, and (2,2), beaten by (3,3), takes rank 3.
            Assert.True(analysis.GetMOOResultAnalysisResults(points, true, ""));
            Assert.Equal(new[] { 2, 3, 2, 2, 1 }, analysis.Ranks);

            // This point has only one objective while the others have two, and the test expects
            // the analysis to return false.
            points.Add(new List<decimal> { 5 }, new List<double> { 1 });
            Assert.False(analysis.GetMOOResultAnalysisResults(points, false, ""));
        }

        [Fact]
        public void MultiObjectiveTableIsOrderedByRank()
        {
            using (TestHost host = new TestHost(2))
            {
                OptimizationWindow window = WindowTests.OpenWindow(host);
                WindowTests.Run(window, 15);
                DataGridView grid = WindowTests.Find<DataGridView>(window, "results");
                // With two objectives, the first column holds Pareto ranks instead of objective
                // values.
                List<int> ranks = Column(grid, 0).Select(int.Parse).ToList();
                Assert.Equal(15, ranks.Count);
                Assert.Equal(1, ranks[0]);
                Assert.Equal(ranks.OrderBy(r => r), ranks);
                Assert.Equal(new[] { "Rank", "Volume", "Obj1", "Obj2", "Parameters" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            }
        }

        [Fact]
        public void ReadResultsOpenInTheTable()
        {
            using (TestHost host = new TestHost())
            {
                host.Component.optimizationType = OptimizationType.Maximize;
                host.Component.resultSerializationStatus = ResultSerializationStatus.ResultObtainedFromOptimizer;
                host.Component.Points = new Dictionary<IList<decimal>, IList<double>>
                {
                    { new List<decimal> { 1, 2 }, new List<double> { 3 } },
                    { new List<decimal> { -1.5m, 4 }, new List<double> { 7 } },
                };
                host.Component.GhInOut_Instantiate();
                host.Component.GhInOut.SetOutput();
                GH_Chunk saved = new GH_Chunk();
                host.Component.Write(saved);
                // Points is cleared before Read, so any rows in the table can only come from what
                // Write stored in the chunk.
                host.Component.Points = null;
                host.Component.Read(saved);

                OptimizationWindow window = WindowTests.OpenWindow(host);
                DataGridView grid = WindowTests.Find<DataGridView>(window, "results");
                // The component is maximizing, so the larger objective, 7, is listed above 3, and
                // its parameters come first in the next column.
                Assert.Equal(new[] { "7", "3" }, Column(grid, 0));
                Assert.Equal(new[] { "-1.5,4", "1,2" }, Column(grid, 1));
                Assert.True(WindowTests.Find<RadioButton>(window, "maximize").Checked);
            }
        }
    }
}
