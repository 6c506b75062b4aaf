/*
 * Builds the optimization dialog. The left side holds solver preset and settings, minimize or
 * maximize, optional stop limits, runs and logging. The right side holds a progress chart and the
 * results grid. Start copies every setting into OptimizationLoop's static fields and runs
 * RunOptimizationLoopMultiple on a BackgroundWorker with the component as argument. The worker
 * talks back only through progress reports. A report with percentage 0 carries parameters to set
 * on the sliders on the UI thread, after which GrasshopperStatus is set to RequestProcessed. Any
 * other report carries chart values. When the worker completes, Start is enabled again and the
 * results table is refilled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Opossum2_0_Proto_A.Solvers;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Settings, start and stop of an optimization run, its progress chart and the results table.
    /// The run itself is OptimizationLoop on a BackgroundWorker; for every trial it asks this
    /// window, on the UI thread, to set the sliders and recompute the document.
    /// </summary>
    internal class OptimizationWindow : Form
    {
        public enum GrasshopperStates
        {
            /// <summary>
            /// Set by the worker when it posts a slider request; the UI thread replaces it with
            /// RequestProcessed once the document has been recomputed.
            /// </summary>
            RequestSent,
            RequestProcessed
        }

        /// <summary>
        /// Upper bound of both iteration inputs, also handed to OptimizationLoop as MaxIterMax.
        /// </summary>
        private const int MaxIterMax = 10000;

        private readonly OptimizationComponent _component;
        private readonly BackgroundWorker _worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        private readonly ComboBox _presets;
        private readonly TextBox _expertSettings;
        private readonly RadioButton _maximize;
        private readonly CheckBox _maxIterOn, _noProgressOn, _durationOn, _runsOn, _logOn;
        private readonly NumericUpDown _maxIter, _noProgress, _duration, _runs;
        private readonly TextBox _logName;
        private readonly Button _start;
        private readonly Panel _chart;
        private readonly WindowOpossumResultsList _results;
        /// <summary>
        /// Values the chart draws. The list is replaced, not edited, on each report and on Start.
        /// </summary>
        private List<double> _chartValues = new List<double>();

        // The worker spins on this until the UI thread has processed its request.
        private volatile GrasshopperStates _grasshopperStatus;

        /// <summary>
        /// The volatile field makes writes from the UI thread visible to the worker thread that
        /// polls this property.
        /// </summary>
        public GrasshopperStates GrasshopperStatus
        {
            get { return _grasshopperStatus; }
            set { _grasshopperStatus = value; }
        }

        public OptimizationWindow(OptimizationComponent component)
        {
            _component = component;
            Text = "Opossum";
            ClientSize = new Size(760, 470);

            _presets = new ComboBox { Name = "presets", DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(10, 10, 300, 24) };
            // The preset list depends on whether the component links more than one objective at
            // the time the window is built.
            _presets.Items.AddRange(SolverList.GetPresetNames(component.GhInOut.IsMultiObjective).ToArray<object>());
            _presets.SelectedIndexChanged += Presets_SelectedIndexChanged;
            _expertSettings = new TextBox { Name = "expertSettings", Multiline = true, ScrollBars = ScrollBars.Vertical, Bounds = new Rectangle(10, 40, 300, 80) };
            RadioButton minimize = new RadioButton { Name = "minimize", Text = "Minimize", Bounds = new Rectangle(10, 128, 100, 22) };
            _maximize = new RadioButton { Name = "maximize", Text = "Maximize", Bounds = new Rectangle(120, 128, 100, 22) };
            // Anything other than Maximize, including an unset type, selects Minimize.
            minimize.Checked = component.optimizationType != OptimizationType.Maximize;
            _maximize.Checked = !minimize.Checked;
            Controls.AddRange(new Control[] { _presets, _expertSettings, minimize, _maximize });

            // Each limit pairs a check box with a number box on one row. The numbers are used only
            // when their box is checked, except that the values are still copied on Start.
            _maxIterOn = AddLimit("maxIter", "Maximum iterations", 160, 1, MaxIterMax, 100, out _maxIter);
            _noProgressOn = AddLimit("noProgress", "Iterations without progress", 190, 1, MaxIterMax, 50, out _noProgress);
            _durationOn = AddLimit("duration", "Maximum duration (s)", 220, 1, 1000000, 3600, out _duration);
            _runsOn = AddLimit("runs", "Number of runs", 250, 1, 1000, 1, out _runs);
            _logOn = new CheckBox { Name = "logOn", Text = "Log", Bounds = new Rectangle(10, 280, 190, 22) };
            _logName = new TextBox { Name = "logName", Text = "OpossumLog", Bounds = new Rectangle(210, 280, 100, 22) };
            _start = new Button { Name = "start", Text = "Start", Bounds = new Rectangle(10, 315, 145, 28) };
            Button stop = new Button { Name = "stop", Text = "Stop", Bounds = new Rectangle(165, 315, 145, 28) };
            _start.Click += Start_Click;
            // CancelAsync only sets the worker's CancellationPending, so the run stops when
            // OptimizationLoop checks it.
            stop.Click += (sender, e) => _worker.CancelAsync();
            Controls.AddRange(new Control[] { _logOn, _logName, _start, stop });

            _chart = new Panel { Name = "chart", BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White, Bounds = new Rectangle(320, 10, 430, 180) };
            _chart.Paint += Chart_Paint;
            DataGridView grid = new DataGridView
            {
                Name = "results",
                Bounds = new Rectangle(320, 200, 430, 260),
                AllowUserToAddRows = false,
                ReadOnly = true,
                RowHeadersVisible = false
            };
            grid.CellDoubleClick += Grid_CellDoubleClick;
            Controls.AddRange(new Control[] { _chart, grid });
            _results = new WindowOpossumResultsList(component, grid);

            // The loop receives the component through the DoWork event's argument given to
            // RunWorkerAsync.
            _worker.DoWork += OptimizationLoop.RunOptimizationLoopMultiple;
            _worker.ProgressChanged += Worker_ProgressChanged;
            _worker.RunWorkerCompleted += (sender, e) =>
            {
                _start.Enabled = true;
                // Refilled after every run, whether it ended normally, was stopped or failed.
                _results.Fill();
            };

            // Selecting the first preset after its handler is attached also fills the expert
            // settings with that preset's defaults.
            if (_presets.Items.Count > 0)
                _presets.SelectedIndex = 0;
            // Results that were loaded from a file show at once, without a run.
            if (component.resultSerializationStatus == ResultSerializationStatus.ResultLoadedFromFile)
                _results.Fill();
        }

        /// <summary>
        /// Places the check box at x 10 and its number box at x 210 on row y, returning the check
        /// box and passing the number box out.
        /// </summary>
        private CheckBox AddLimit(string name, string text, int y, int minimum, int maximum, int value, out NumericUpDown number)
        {
            CheckBox on = new CheckBox { Name = name + "On", Text = text, Bounds = new Rectangle(10, y, 190, 22) };
            number = new NumericUpDown { Name = name, Minimum = minimum, Maximum = maximum, Value = value, Bounds = new Rectangle(210, y, 100, 22) };
            Controls.Add(on);
            Controls.Add(number);
            return on;
        }

        private void Presets_SelectedIndexChanged(object sender, EventArgs e)
        {
            OptimizationLoop.PresetIndex = _presets.SelectedIndex;
            // Picking a preset replaces any edited expert settings with that preset's defaults.
            _expertSettings.Text = SolverList.GetDefaultCommandLineParametersByIndex(_component.GhInOut.IsMultiObjective, _presets.SelectedIndex);
        }

        private void Start_Click(object sender, EventArgs e)
        {
            OptimizationLoop.PresetIndex = _presets.SelectedIndex;
            // The lines of the settings box are joined by spaces into one command line.
            OptimizationLoop.ExpertSettings = string.Join(" ", _expertSettings.Lines);
            OptimizationLoop.BolMaximize = _maximize.Checked;
            _component.optimizationType = _maximize.Checked ? OptimizationType.Maximize : OptimizationType.Minimize;
            OptimizationLoop.BolMaxIter = _maxIterOn.Checked;
            OptimizationLoop.MaxIter = (int)_maxIter.Value;
            OptimizationLoop.MaxIterMax = MaxIterMax;
            OptimizationLoop.BolMaxIterNoProgress = _noProgressOn.Checked;
            OptimizationLoop.MaxIterNoProgress = (int)_noProgress.Value;
            OptimizationLoop.BolMaxDuration = _durationOn.Checked;
            OptimizationLoop.MaxDuration = (double)_duration.Value;
            OptimizationLoop.BolRuns = _runsOn.Checked;
            // With runs unchecked exactly one run is made, whatever the number box shows.
            OptimizationLoop.Runs = _runsOn.Checked ? (int)_runs.Value : 1;
            OptimizationLoop.BolLog = _logOn.Checked;
            OptimizationLoop.LogName = _logName.Text;

            _chartValues = new List<double>();
            _chart.Invalidate();
            // Start stays disabled until RunWorkerCompleted, so a second run cannot start while
            // one is busy; RunWorkerAsync would throw if the worker were still busy.
            _start.Enabled = false;
            _worker.RunWorkerAsync(_component);
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            GrasshopperInOut ghInOut = _component.GhInOut;
            // Percentage 0 is the slider request. SetSliderValues also recomputes the document,
            // and only then is the worker released to read the objectives.
            if (e.ProgressPercentage == 0)
            {
                ghInOut.SetSliderValues((IList<decimal>)e.UserState);
                GrasshopperStatus = GrasshopperStates.RequestProcessed;
                return;
            }
            // In hypervolume mode the chart shows a copy of the shared hypervolume list; otherwise
            // the report's own values are copied. Copying keeps later changes to either source out
            // of the chart until the next report.
            _chartValues = ghInOut.isMultipleObjective && ghInOut.isHypervolumeDisplayed
                ? ghInOut.hypervolumeValueList.ToList()
                : ((IEnumerable<double>)e.UserState).ToList();
            _chart.Invalidate();
        }

        private void Chart_Paint(object sender, PaintEventArgs e)
        {
            // NaN and infinite values are dropped, and fewer than two remaining values draw
            // nothing because a line needs two points.
            List<double> values = _chartValues.Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToList();
            if (values.Count < 2)
                return;
            double min = values.Min();
            double range = values.Max() - min;
            // A flat series would divide by zero, so the range becomes 1 and the line lies along
            // the bottom.
            if (range == 0)
                range = 1;
            Rectangle area = _chart.ClientRectangle;
            area.Inflate(-10, -10);
            // Points are spread evenly across the inset area and scaled by value. With values 2,
            // 4, 6 the min is 2 and the range is 4, so the middle point sits at half the width and
            // half the height, and 6 sits at the top.
            PointF[] points = values
                .Select((v, i) => new PointF(area.Left + area.Width * i / (float)(values.Count - 1), area.Bottom - (float)((v - min) / range * area.Height)))
                .ToArray();
            e.Graphics.DrawLines(Pens.RoyalBlue, points);
            // The latest value is printed in the top-left corner with six significant digits.
            e.Graphics.DrawString(values.Last().ToString("G6"), Font, Brushes.Black, area.Left, area.Top);
        }

        private void Grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on the header row has index -1.
            IList<decimal> parameters = e.RowIndex < 0 ? null : _results.GetParametersFromRow(e.RowIndex);
            // A row that gives no parameters is ignored.
            if (parameters == null)
                return;
            // The slider links are gathered again first, so the parameters go to the sliders
            // currently linked, in their current order.
            _component.GhInOut.SetInputs();
            _component.GhInOut.SetSliderValues(parameters);
        }
    }
}
