using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Opossum2_0_Proto_A
{
    //Used for display of "ObjValue": "ParameterSetNumber" value columns
    #region WindowOpossumResultsList
    /// <summary>
    /// wrapper code to fill and maintain the table of solutions displayed in CompOpossum3.cs 
    /// </summary>
    class WindowOpossumResultsList
    {
        private OptimizationComponent opossumComp;
        private readonly DataGridView dataGridResults;
        #region column representation in CompOpossum3.cs
        private const string objectiveColumnNamePrefix = "objective_";
        private const string objectiveColumnLabelPrefix = "Obj";

        private const string parameterColumnNamePrefix = "parameters";
        private const string parameterColumnLabelPrefix = "Parameters";

        private const string volumeColumnNamePrefix = "volume";
        private const string volumeColumnLabelPrefix = "Volume";

        private const string rankColumnNamePrefix = "rank";
        private const string rankColumnLabelPrefix = "Rank";
        #endregion
        /// <summary>
        /// Maps the encoded parameter string to its point, so a selected row's parameter cell can
        /// be turned back into the original parameter list. Points with an equal encoding are
        /// stored once; the first one added wins.
        /// </summary>
        private Dictionary<string, KeyValuePair<IList<decimal>, IList<double>>> pointDict = new Dictionary<string, KeyValuePair<IList<decimal>, IList<double>>>();

        public WindowOpossumResultsList(OptimizationComponent component, DataGridView dataGrid)
        {
            opossumComp = component;
            dataGridResults = dataGrid;
        }
        /// <summary>
        /// Hashs the encoded ParameterList to obj Value
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        private bool CreatePointDictonary(IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> pts)
        {
            foreach (KeyValuePair<IList<decimal>, IList<double>> p in pts)
            {
                string parameterString = GenerateVariableStringFromPoint(p);
                // Entries are never removed, so keys from earlier fills stay available across
                // refreshes and a repeated parameter set is not re-added.
                if (!pointDict.ContainsKey(parameterString))
                {
                    pointDict.Add(parameterString, p);
                }
            }
            return true;
        }
        /// <summary>
        /// Encode parameter set in one string
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        private string GenerateVariableStringFromPoint(KeyValuePair<IList<decimal>, IList<double>> point)
        {
            return GenerateVariableStringFromDecimalArray(point.Key);
        }
        private string GenerateVariableStringFromDecimalArray(IList<decimal> parameters)
        {
            return Parsing.Decimals2String(parameters);
        }
        /// <summary>
        /// encodes input coming from Grasshopper (region, paretoRank and Volume are not important)
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public IList<decimal> GetParametersFromRow(int row)
        {
            //obtaining the original ParameterList of the row as choosen by the user calling this method:
            string key = GetDictonaryKeyFromRow(row);
            if (key == null)
                return null;
            // A row whose parameter cell was left empty, or holds a string not produced by the
            // encoding, yields null instead of throwing.
            if (!pointDict.ContainsKey(key))      
                return null;
            return pointDict[key].Key;
        }
        public string GetDictonaryKeyFromRow(int row)
        {
            if (dataGridResults == null)
                return null;
            // The parameter string is expected in the last column in both layouts; Fill always
            // adds it last, so the key lookup depends on that column order.
            int ColumnParameters = dataGridResults.Columns.Count - 1;//assumption: in dataGrid are always the parameter in the last column 
            //assumption: parameter row input is sorted no matter which ranking etc..
            if (dataGridResults.Rows.Count > row && dataGridResults.Columns.Count > ColumnParameters)
                return dataGridResults.Rows[row].Cells[ColumnParameters].Value?.ToString();
            return null;
        }
        public void Clear()
        {
            dataGridResults.Rows.Clear();
        }
        private bool bolSortable = true;
        /// <summary>
        /// Rebuilds the columns and rows from scratch on every call; returns false when there are
        /// no points or the multi-objective analysis fails, leaving the grid empty.
        /// </summary>
        public bool Fill() // Called when new Data is collected in OptimizationLoop during simulation
        {
            Clear();
            int objs = 0; //amount of displayed objective values
            int minColumnWidth = 50;
            
            // When results are assembled from saved data, the maximise flag is taken from the
            // component so sorting and ranking follow the stored optimisation direction.
            if (this.opossumComp.resultSerializationStatus == ResultSerializationStatus.ResultLoadedFromFile)
            {//obtaining BolMaximize parameter from file
                try
                {
                    if (this.opossumComp.optimizationType == OptimizationType.Maximize)
                        OptimizationLoop.BolMaximize = true;
                    else
                        OptimizationLoop.BolMaximize = false;
                }
                catch (Exception)
                {

                }
            }
            IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> pts = null;
            if (this.opossumComp.resultSerializationStatus == ResultSerializationStatus.ResultObtainedFromOptimizer)
            {
                if (OptimizationLoop.SimulatedPoints == null)
                    return false;
                pts = OptimizationLoop.SimulatedPoints;
            }
            else if (this.opossumComp.resultSerializationStatus == ResultSerializationStatus.ResultLoadedFromFile)
            {
                if (this.opossumComp.Points == null)
                    return false;
                pts = this.opossumComp.Points; 
            }

            // Empty input stops here so that later code can read the first point and the first
            // objective without bounds checks.
            if ((pts == null) || (pts.Count() == 0))
            {
                return false;
            }
            // The dictionary must be filled before any row is shown, otherwise a double-clicked
            // row could not be mapped back to its parameters.
            CreatePointDictonary(pts);

            //multi objective visualization structure
            if (this.opossumComp.GhInOut.IsMultiObjective)
            {//Sortition by pareto rank and hypervolume contribution
                OptResultAnalysis MOOResultAnalysis = new OptResultAnalysis();
                if (!MOOResultAnalysis.GetMOOResultAnalysisResults(pts, OptimizationLoop.BolMaximize, this.opossumComp.GhInOut.ComponentFolder))
                    return false;

                // Ranks and volumes are assumed to follow the order of pts, so index i of each
                // array describes the same point.
                int[] ranks = MOOResultAnalysis.Ranks.ToArray<int>();
                double[] volumes = MOOResultAnalysis.Volumes.ToArray<double>();

                IEnumerable<IList<decimal>> snapshots = pts.Select(p => p.Key);
                IEnumerable<IList<double>> results = pts.Select(p => p.Value);

                MOOresult[] mooResults = new MOOresult[pts.Count()];
                for (int i = 0; i < pts.Count(); ++i)
                    mooResults[i] = new MOOresult(snapshots.ElementAt(i).ToArray(), results.ElementAt(i).ToArray(), ranks[i], volumes[i]);
                // The objective count is taken from the first result, which assumes every point
                // has the same number of objectives.
                objs = mooResults[0].Objectives.Length;
                // Sorted by Pareto rank first, then by hypervolume ascending within a rank. For
                // example rank 1 with volume 0.2 comes before rank 1 with volume 0.5, and both
                // come before any rank 2 point.
                mooResults = mooResults.OrderBy(result => result.ParetoRank).ThenBy(result => result.Hypervolume).ToArray();

                dataGridResults.Columns.Clear();
                // Column layout: rank, volume, Obj1..ObjN, Parameters. The cell indices below (0,
                // 1, j + 2, objs + 2) depend on this order.
                dataGridResults.Columns.Add(rankColumnNamePrefix, rankColumnLabelPrefix);
                dataGridResults.Columns.Add(volumeColumnNamePrefix, volumeColumnLabelPrefix);
                for (int i = 0; i < objs; ++i)
                    dataGridResults.Columns.Add(objectiveColumnNamePrefix + (i + 1).ToString(), objectiveColumnLabelPrefix + (i + 1).ToString());
                dataGridResults.Columns.Add(parameterColumnNamePrefix, parameterColumnLabelPrefix);

                for (int i = 0; i < mooResults.Length; i++)
                {
                    dataGridResults.Rows.Add();
                    dataGridResults.Rows[i].Cells[0].Value = mooResults[i].ParetoRank;
                    try
                    {
                        // Rounded to three decimals with halves going away from zero, so 0.12345
                        // becomes 0.123 and -0.0125 becomes -0.013.
                        dataGridResults.Rows[i].Cells[1].Value = Math.Round(mooResults[i].Hypervolume, 3,
                            MidpointRounding.AwayFromZero);
                    }
                    catch (Exception)
                    {
                        dataGridResults.Rows[i].Cells[1].Value = mooResults[i].Hypervolume;
                    }
                    for (int j = 0; j < objs; ++j)
                    {
                        try
                        {
                            dataGridResults.Rows[i].Cells[j + 2].Value = Math.Round(mooResults[i].Objectives[j], 3,
                                MidpointRounding.AwayFromZero);
                        }
                        catch (Exception)
                        {
                            dataGridResults.Rows[i].Cells[j + 2].Value = mooResults[i].Objectives[j];
                }
                    }
                    try
                    {
                        dataGridResults.Rows[i].Cells[objs + 2].Value = GenerateVariableStringFromDecimalArray(mooResults[i].Parameters);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            else
            {//Single objective visualization structure
                #region sortieren by desire OrderByDescending<p => p.Value]//by the first objective value if existing (y1 < y2 < y3 ...)
                try
                {
                    // Only the first objective is used for ordering, descending when maximising.
                    // If a point has no objective value the sort is skipped and the original order
                    // is kept.
                    pts = (OptimizationLoop.BolMaximize)
                        ? pts.OrderByDescending(p => p.Value[0]).ToList()
                        : pts.OrderBy(p => p.Value[0]).ToList();
                }
                catch (Exception) { }
                #endregion

                dataGridResults.Columns.Clear();

                // The objective count found here is not used afterwards; single-objective mode
                // always shows only the first objective column.
                if (this.opossumComp.resultSerializationStatus == ResultSerializationStatus.ResultObtainedFromOptimizer)
                {
                    List<Double> objValues = new List<Double>(); //coming live from grasshopper
                    if(opossumComp.GhInOut != null)
                        objValues = opossumComp.GhInOut.GetObjectiveValues(); 

                    // A single NaN value is treated as no objective, which is how a zero fitness
                    // weight shows up.
                    if (objValues == null ||  objValues.Count < 1 || (objValues.Count == 1 &&  Double.IsNaN(objValues[0])) )
                        objs = 0; //if one objectiveValues error occured due to fitness weightFactor = 0
                    else if(opossumComp.GhInOut != null)
                        objs = opossumComp.GhInOut.ObjectiveN; //true objective value amount of current problem 
                }
                else if (this.opossumComp.resultSerializationStatus == ResultSerializationStatus.ResultLoadedFromFile)
                {
                    objs = opossumComp.NumberOfObjectives; //comming from file
                }

                dataGridResults.Columns.Add(objectiveColumnNamePrefix , objectiveColumnLabelPrefix);
                dataGridResults.Columns.Add(parameterColumnNamePrefix, parameterColumnLabelPrefix);

                dataGridResults.Columns[parameterColumnNamePrefix].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill; //fill in horizontal direction
                // pts is read by index through ElementAt; rows are added first so that row index i
                // matches element i.
                if (pts != null && pts.Count() > 0)
                {
                    foreach (KeyValuePair<IList<decimal>, IList<double>> p in pts)
                    {
                        dataGridResults.Rows.Add();
                    }
                    //filling table cells with data
                    for (int i = 0; i < pts.Count(); i++)
                    {
                        double objValue = 0;        
                        try
                        {
                            objValue = Math.Round(pts.ElementAt(i).Value[0], 3, MidpointRounding.AwayFromZero);
                            dataGridResults.Rows[i].Cells[0].Value = objValue;  //first one is the objValue
                        }
                        catch (Exception) {
                            // A point without an objective value gets an empty cell.
                            dataGridResults.Rows[i].Cells[0].Value = pts.ElementAt(i).Value.Cast<object>().FirstOrDefault();
                        }
                        try
                        {
                            dataGridResults.Rows[i].Cells[1].Value = GenerateVariableStringFromPoint(pts.ElementAt(i)); // & its corresponding encoded ParameterSet
                        }
                        catch (Exception) { }
                    }
                }
            }
            
            // Flattens all rows into their cells so the same tooltip is set on every cell.
            foreach (DataGridViewCell cell in dataGridResults.Rows.Cast<DataGridViewRow>().SelectMany(row => row.Cells.Cast<DataGridViewCell>(), (row, cell) => cell))
            {
                cell.ToolTipText = "This table lists the optimization results." + Environment.NewLine + "Double-click a cell to reset Grasshopper to the corresponding solution.";
            }
            for (var c = 0; c < dataGridResults.ColumnCount; c++)
            {
                // Automatic sorting lets the user reorder rows; the parameter string in each row
                // still resolves through the dictionary, whatever position the row ends up in.
                if (bolSortable)
                    dataGridResults.Columns[c].SortMode = DataGridViewColumnSortMode.Automatic;
                else
                    dataGridResults.Columns[c].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            foreach (DataGridViewColumn column in dataGridResults.Columns)
            {
                // Widths are measured without headers, and the 50-pixel minimum is applied after
                // measuring so short values still get a usable width.
                column.Width = column.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCellsExceptHeader, true);
                column.MinimumWidth = minColumnWidth;
            }
            // Under Mono GetPreferredWidth gives 5 pixels once an earlier fill needed a scroll bar;
            // this measures the cells on both runtimes.
            dataGridResults.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader);
            // The parameter column is fixed at the width set above and cannot be resized by the
            // user.
            dataGridResults.Columns[parameterColumnNamePrefix].Resizable = DataGridViewTriState.False; //user cannot change widths of parameter column
            return true;
        }
    }
    #endregion
    // modifies the datagrid columns editing behaviour to not show the editing box
    public class ResultGridTextBoxColumn : DataGridTextBoxColumn //used by CompOpossum3
    {
        /// <summary>
        /// Overriding Edit with an empty body means no editing box is ever opened, so cells stay
        /// display-only.
        /// </summary>
        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText, bool cellIsVisible)
        {
            //Do nothing to show nothing of editing box
        }
    }
}
