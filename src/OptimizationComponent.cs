using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Opossum2_0_Proto_A.Solvers;
using Grasshopper.Kernel.Data;
using System.Globalization;
using System.Threading;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using System.Text;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Main Opossum Component. Input is acquired from connected components in
    /// the Grasshopper Canvas upon opening the Opossum Window. The results are written in the Optimization Window.
    /// Based on Galapagos interface.
    /// See for Component Structure: https://developer.rhino3d.com/guides/grasshopper/simple-components-in-visual-studio-csharp/
    /// </summary>
    public class OptimizationComponent : GH_Component
    {
        // Constants for deserialization of grasshopper file in which component data is saved and for serialization of
        // component data in grasshopper file
        #region
        public const string OpossumDataLabel = "OpossumData";
        /// <summary>
        /// These label strings are the keys under which data sits in saved files, so renaming any
        /// of them leaves existing files unreadable by Read.
        /// </summary>
        public const string VariableCountLabel = "variable_count";
        public const string VariableLabel = "variable";
        public const string SimulatorCountLabel = "simulator_count";
        public const string SimulatorLabel = "simulator";
        public const string ObjectiveCountLabel = "objective_count";
        public const string ObjectiveLabel = "objective";
        public const string OptimizationTypeLabel = "OptimizationType";
        public const string ResultSerializationStatusLabel = "ResultSerializationStatus";
        public const string PointsCountLabel = "PointsCount";
        public const string ParameterListLabel = "ParameterList";
        public const string ObjectiveListLabel = "ObjectiveList";
        public const string ObjectiveValueLabel = "ObjectiveValue";
        public const string NumberOfObjectivesLabel = "NumberOfObjectives";
        #endregion

        /// <summary>
        /// Reference to Optimization Window
        /// </summary>
        internal OptimizationWindow OptimizationWindow = null;

        /// <summary>
        /// Reference to License Window
        /// </summary>
        internal LicenseWindow LicenseWindow = null;

        /// <summary>
        /// Reference to Grasshopper In- and Output Class. Needed for interface to use functionality from Opossum solver collection.
        /// </summary>
        internal GrasshopperInOut GhInOut;

        /// <summary>
        /// Icon of the component button in the Grasshopper Canvas
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.opossumNewest_24x24_logo; }
        }

        /// <summary>
        /// Component Guid identifies component in grasshopper file. Is hardcoded
        /// </summary>
        public override Guid ComponentGuid
        {
            // This Guid identifies the component type in saved files and is matched in
            // getOpossumDocumentObjectList, so changing it leaves older files with an unknown
            // component.
            get { return new Guid("32928433-2ec8-4b2d-b330-c23d55a8a204"); }
        }

        /// <summary>
        /// The version. Publicly accessible for license validation.
        /// </summary>
        public static string version = "MOOpossum 2.1.0";

        /// <summary>
        /// List of Grasshopper Guids attached to all variables
        /// </summary>
        public List<Guid> VariableGuids { get; }

        /// <summary>
        /// List of Grasshopper Guids attached to the simulator
        /// </summary>
        public List<Guid> SimulatorGuids { get; set; }

        /// <summary>
        /// List of Grasshopper Guids attached to all objectives
        /// </summary>
        public List<Guid> ObjectiveGuids { get; set; }

        /// <summary>
        /// Optimization type. Can be minimization or maximization. Default is minimization
        /// </summary>
        public OptimizationType optimizationType { get; set; }

        /// <summary>
        /// Store if result is loaded from file or obtained from optimizer. So function 'SolveInstance' can update the optimization window for the new data.
        /// </summary>
        public ResultSerializationStatus resultSerializationStatus { get; set; }

        /// <summary>
        /// Shows whether function version is MOOpossum by checking version number for 'M'.
        /// </summary>
        public bool IsMopossum { 
            get {
                // Only the version string decides this; with "MOOpossum 2.1.0" it returns true.
                return version.Contains("M");
            } 
        }
        
        /// <summary>
        /// Shows whether function version is Vopossum by checking version number for 'V'.
        /// </summary>
        public bool IsVopossum { 
            get {
                // With the current version string this is false, so the output parameter and
                // SolveInstance stay inactive.
                return version.Contains("V");
            } 
        }

        /// <summary>
        /// Shows whether more than one objective is attached to the component
        /// </summary>
        public bool IsMultipleObjective {
            get {
                // Write uses this to choose between the multi- and single-objective formats, while
                // Read goes by the stored NumberOfObjectives instead.
                return ObjectiveGuids.Count > 1;
            } 
        }

        /// <summary>
        /// Points(x,y). y holds the objective values.
        /// </summary>
        public IEnumerable<KeyValuePair<IList<decimal>, IList<double>>> Points { get; set; }

        /// <summary>
        /// How many points exist
        /// </summary>
        public int PointsCount { get; set; }

        /// <summary>
        /// How many objectives are in component
        /// </summary>
        public int NumberOfObjectives { get; set; }

        /// <summary>
        /// Explicitly shows whether the Hypervolume convergence plot shall be displayed
        /// </summary>
        public bool IsHypervolumeDisplayed { get; set; } = false;

        /// <summary>
        /// OptimizationComponent constructor informing about its name, purpose and category position in the Grasshopper canvas.
        /// </summary>
        public OptimizationComponent()
          : base("Opossum 2.0", "Optimization Solver with Surrogate Models", "Opossum provides model-based, gradient-free, and global optimization. Its GUI is based on Galapagos; the optimization back-end it relies on the RBFOpt library (https://projects.coin-or.org/RBFOpt/wiki).", "Params", "Util")
        {
            // Gives each new component its own instance Guid, separate from the fixed type Guid in
            // ComponentGuid.
            this.NewInstanceGuid();
            OptimizationWindow = null;
            VariableGuids = new List<Guid>();
            SimulatorGuids = new List<Guid>();
            ObjectiveGuids = new List<Guid>();
        }

        /// <summary>
        /// Component appereance on gh canvas. Denotes position in the panel section of the category.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.senary; } }

        /// <summary>
        /// Inputs are set by connected components in the grasshopper canvas.
        /// </summary>
        /// <param name="pManager"></param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

        }

       
        /// <summary>
        /// Trigger for solving instance.  
        /// Unused as long as MOOpossum. If Version is changed to Vopossum, it will register the output if this is
        /// connected to another component.
        /// </summary>
        /// <param name="pManager">Parameter manager for component</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Unused ...
            // ... as of yet
            if (IsVopossum)
            {
                // The output index 0 registered here is the index SolveInstance writes to, so the
                // two must stay in step.
                pManager.AddGenericParameter("Surrogate", "S", "Surrogate Model for Interactive Visualization", GH_ParamAccess.item);
            }
        }

        /// <summary>
        /// Create custom mouse reactions for canvas, including the context menu to access load/save if any file is active and
        /// the reaction to double click.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new OpComponentAttributes(this);
        }


        /// <summary>
        /// Manages display of a compact License window directly upon first mouse click
        /// </summary>
        public void ShowLicenseWindow()
        {
            GH_DocumentEditor DocEditor = Instances.DocumentEditor;

            // A closed form is disposed and cannot be shown again, so a fresh window is built in
            // that case as well as on first use.
            if (this.LicenseWindow is null || this.LicenseWindow.IsDisposed)
            {
                this.LicenseWindow = new LicenseWindow(this)
                {
                    StartPosition = FormStartPosition.Manual
                };
                GH_WindowsFormUtil.CenterFormOnWindow(LicenseWindow, DocEditor, true);
                // Registering with FormShepard ties the window to the canvas editor so it is
                // handled along with the editor's other forms.
                DocEditor.FormShepard.RegisterForm(this.LicenseWindow);
            }
            LicenseWindow.Show(DocEditor);
        }


        /// <summary>
        /// Manages display of the Optimization window and loads preset solver settings
        /// </summary>
        public void ShowOptimizationWindow()
        {
            // Set culture to make points accepted on all systems
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // Instantiate GrasshopperInOut class
            GhInOut_Instantiate();

            // Get Variables and objective and save data in component GUID (VariableGuids and ObjectiveGuid)
            if (!GhInOut.SetOutput())
            {
                // The window only opens once the linked variables and objectives have been
                // gathered; on failure nothing is shown.
                ErrorMessage.ShowError("Getting Variables and/or Objective failed", true);
                return;
            }

            // Check whether there are any solvers to offer in the Solvers.txt
            if (SolverList.GetPresetNames(GhInOut.IsMultiObjective).Count == 0)
            {
                // Opening the window with no preset solvers for the current single- or
                // multi-objective mode would leave nothing to run, so it stops here.
                MessageBox.Show("No solvers found!", "Opossum Error");
                return;
            }

            // Needed to open window in front of canvas
            GH_DocumentEditor DocEditor = Instances.DocumentEditor;

            // Check whether optimization window is open. If not  open it and center it on the component.
            if (this.OptimizationWindow == null || this.OptimizationWindow.IsDisposed)
            {
                // Only one optimization window exists per component; a second call brings the
                // existing one forward instead of creating another.
                this.OptimizationWindow = new OptimizationWindow(this)
                {
                    StartPosition = FormStartPosition.Manual
                };
                GH_WindowsFormUtil.CenterFormOnWindow(OptimizationWindow, DocEditor, true);
                DocEditor.FormShepard.RegisterForm(this.OptimizationWindow);
            }

            // Show window
            OptimizationWindow.Show(DocEditor);
        }

        /// <summary>
        /// Collects all user objects in the document.
        /// </summary>
        /// <param name="input_Guid_string"></param>
        /// <returns></returns>
        public List<IGH_DocumentObject> getGrasshopperDocumentObjectList(string input_Guid_string)
        {
            // List to save user objects in
            List<IGH_DocumentObject> listOfObjectInDocument = new List<IGH_DocumentObject>();

            // Get every user object in grasshopper
            IGH_DocumentObject[] allDocumentObjects = OnPingDocument().Objects.ToArray();

            // Test whether user object is exactly defined Opossum user object. If so save in list
            foreach (IGH_DocumentObject documentObject in allDocumentObjects)
            {
                string guidOfCurrentComponent;
                try
                {
                    // The Guid is compared as a string. An object whose ComponentGuid throws gets
                    // an empty string, which never matches a Guid string, so it is left out.
                    guidOfCurrentComponent = documentObject.ComponentGuid.ToString();
                }
                catch (Exception)
                {
                    guidOfCurrentComponent = "";
                }
                if (guidOfCurrentComponent == input_Guid_string)
                {
                    try
                    {
                        listOfObjectInDocument.Add(documentObject);

                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return listOfObjectInDocument;
        }

        /// <summary>
        /// Collects all components being Opossum user objects in the document.
        /// </summary>
        /// <returns></returns>
        public List<IGH_DocumentObject> getOpossumDocumentObjectList()
        {
            // Passing this component's type Guid finds every Opossum component in the document,
            // this one included.
            return getGrasshopperDocumentObjectList(this.ComponentGuid.ToString());
        }

        /// <summary>
        /// Creates a new Grasshopper In- and Output instance for this component.
        /// </summary>
        public void GhInOut_Instantiate()
        {
            // A new instance replaces any previous one, so the links gathered before are read
            // again from the canvas.
            GhInOut = new GrasshopperInOut(this);
        }


        /// <summary>
        /// Unused
        /// </summary>
        /// <param name="da"></param>
        protected override void SolveInstance(IGH_DataAccess da)
        {
            // Unused ...
            if (IsVopossum)
            {
                // ... as of yet
                da.SetData(0, this);
            }
        }


        /// <summary>
        /// Serializes alle necessary data for persistency to file.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            GH_IO.Serialization.GH_IWriter opossumDataWriter = null;
            int tmpNumberOfObjectives = 0;
            int localPointsCount = 0;
            // First create chunk to have order of serialization identical to file structure
            try
            {
                // The chunk must exist before any value is written, since every value below goes
                // into it; Read looks for the same chunk name.
                opossumDataWriter = writer.CreateChunk(OpossumDataLabel);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Serialization failed OpossumData" + Environment.NewLine + exc.ToString());
            }

            // Save variable count
            try
            {
                // Counts are stored before their indexed items so that Read knows how many indices
                // to fetch.
                opossumDataWriter.SetInt32(VariableCountLabel, VariableGuids.Count);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Serialization failed variable_count" + Environment.NewLine + exc.ToString());
            }
            // Save GUIDs of components with associated variables
            try
            {
                for (int i = 0; i < VariableGuids.Count; i++)
                {
                    opossumDataWriter.SetGuid(VariableLabel, i, VariableGuids[i]);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Serialization failed variable" + Environment.NewLine + exc.ToString());
            }
            
            // Save simulator count
            try
            {
                opossumDataWriter.SetInt32(SimulatorCountLabel, SimulatorGuids.Count);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Serialization failed simulator_count" + Environment.NewLine + exc.ToString());
            }
            // Save GUIDs of components with associated simulator
            try
            {
                for (int i = 0; i < SimulatorGuids.Count; i++)
                {
                    opossumDataWriter.SetGuid(SimulatorLabel, i, SimulatorGuids[i]);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Serialization failed simulator" + Environment.NewLine + exc.ToString());
            }
           
            // Save objective count
            try
            {
                opossumDataWriter.SetInt32(ObjectiveCountLabel, ObjectiveGuids.Count);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Serialization failed objective_count" + Environment.NewLine + exc.ToString());
            }
            // Save GUIDs of components with associated objectives
            try
            {
                for (int i = 0; i < ObjectiveGuids.Count; i++)
                {
                    opossumDataWriter.SetGuid(ObjectiveLabel, i, ObjectiveGuids[i]);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Serialization failed objective" + Environment.NewLine + exc.ToString());
            }
            
            // Save optimization type (maximization or minimization)
            try
            {
                // The enum is stored as its integer value, so the order of the enum members must
                // not change or older files will map to the wrong type.
                opossumDataWriter.SetInt32(OptimizationTypeLabel, (int)optimizationType);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Serialization failed OptimizationType" + Environment.NewLine + exc.ToString());
            }
            
            // Save if result was loaded from file or obtained from optimizer
            try
            {
                opossumDataWriter.SetInt32(ResultSerializationStatusLabel, (int)resultSerializationStatus);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Serialization failed ResultSerializationStatus" + Environment.NewLine + exc.ToString());
            }
            
            // Save result points parameters and objective values
            if (IsMultipleObjective)
            {
                // Points is an enumerable, so Count() and ElementAt() walk it from the start; each
                // point is reached by position.
                if (Points != null && Points.Count() > 0)
                {
                    // While a run is live, the objective count comes from the current objective
                    // values. After loading from a file, the count read from that file is kept.
                    if (resultSerializationStatus == ResultSerializationStatus.ResultObtainedFromOptimizer)
                    {
                        List<double> tmp = new List<double>();
                        if (GhInOut != null)
                        {
                            tmp = GhInOut.GetObjectiveValues();
                        }
                        if (tmp is null || tmp.Count < 1 || (tmp.Count == 1 && Double.IsNaN(tmp[0])))
                        {
                            tmpNumberOfObjectives = 0;
                        }
                        else if (GhInOut != null)
                        {
                            tmpNumberOfObjectives = GhInOut.GetObjectiveValues().Count;
                        }
                    }
                    else if (resultSerializationStatus == ResultSerializationStatus.ResultLoadedFromFile)
                    {
                        tmpNumberOfObjectives = NumberOfObjectives;
                    }
                    for (int i = 0; i < Points.Count(); i++)
                    {
                        try
                        {
                            // Skips points holding fewer objective values than expected
                            for (int j = 0; j < tmpNumberOfObjectives; j++)
                            {
                                double tmp = Points.ElementAt(i).Value[j];
                            }
                            // In the multi-objective format every point stores its full array of
                            // objective values under the next index, so a skipped point leaves no
                            // gap.
                            opossumDataWriter.SetDoubleArray(ObjectiveListLabel, localPointsCount, Points.ElementAt(i).Value.ToArray());
                            var tmpParameters = Points.ElementAt(i).Key;
                            string parameterString = "";
                            if (tmpParameters != null && tmpParameters.Count > 0)
                            {
                                // Parameter values are joined with commas, and Read splits on
                                // commas. The decimals are written in the invariant culture, with
                                // a point, whatever the current culture is.
                                parameterString = Parsing.Decimals2String(Points.ElementAt(i).Key);
                                // A point without parameters gets no ParameterList entry at its
                                // index. Read stops at the first index that has no entry.
                                opossumDataWriter.SetString(ParameterListLabel, localPointsCount, parameterString);
                            }
                            localPointsCount++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            else // Single objective
            {
                if (Points != null && Points.Count() > 0)
                {
                    if (resultSerializationStatus == ResultSerializationStatus.ResultObtainedFromOptimizer)
                    {
                        List<double> tmp = new List<double>();
                        if (GhInOut != null)
                        {
                            tmp = GhInOut.GetObjectiveValues();
                        }
                        if (tmp is null || tmp.Count < 1 || (tmp.Count == 1 && Double.IsNaN(tmp[0])))
                        {
                            tmpNumberOfObjectives = 0;
                        }
                        else if (GhInOut != null)
                        {
                            tmpNumberOfObjectives = GhInOut.GetObjectiveValues().Count;
                        }
                    }
                    else if (resultSerializationStatus == ResultSerializationStatus.ResultLoadedFromFile)
                    {
                        tmpNumberOfObjectives = NumberOfObjectives;
                    }
                    for (int i = 0; i < Points.Count(); i++)
                    {
                        try
                        {
                            double tmpObjectiveValue = 0;
                            // In the single-objective format only the first objective value of
                            // each point is stored. A point with an empty value list throws here
                            // and is skipped.
                            tmpObjectiveValue = Points.ElementAt(i).Value[0];
                            opossumDataWriter.SetDouble(ObjectiveValueLabel, localPointsCount, tmpObjectiveValue);
                            var tmpParameters = Points.ElementAt(i).Key;
                            string parameterString = "";
                            if (tmpParameters != null && tmpParameters.Count > 0)
                            {
                                parameterString = Parsing.Decimals2String(Points.ElementAt(i).Key);
                                opossumDataWriter.SetString(ParameterListLabel, localPointsCount, parameterString);
                            }
                            localPointsCount++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // Update count of points and objective values
            if (resultSerializationStatus == ResultSerializationStatus.ResultObtainedFromOptimizer)
            {
                // The counts are updated only for results from the optimizer. Counts loaded from a
                // file are written back unchanged, so a file saved again keeps its original
                // counts.
                PointsCount = localPointsCount;
                NumberOfObjectives = tmpNumberOfObjectives;
            }

            try
            {
                // PointsCount tells Read how many indexed points to fetch, so it counts the
                // points written above, not those that were skipped.
                opossumDataWriter.SetInt32(PointsCountLabel, PointsCount);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Serialization failed PointsCount" + Environment.NewLine + exc.ToString());
            }
           
            try
            {
                opossumDataWriter.SetInt32(NumberOfObjectivesLabel, NumberOfObjectives);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Serialization failed NumberOfObjectives" + Environment.NewLine + exc.ToString());
            }
            // The base data is written after the Opossum chunk, so the standard component data is
            // still saved even if parts above failed.
            return base.Write(writer);
        }

        /// <summary>
        /// Deserializes component data from the Grasshopper file, if existent there.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Clear any potentially loaded data by current window
            VariableGuids.Clear();
            // The lists are cleared first so that data from an earlier read or run does not merge
            // with the file's data; if the chunk is missing, they stay empty.
            SimulatorGuids.Clear();
            ObjectiveGuids.Clear();
            
            // Load opossum data if existing
            GH_IO.Serialization.GH_IReader opossumReader = null;
            try
            {
                opossumReader = reader.FindChunk(OpossumDataLabel);
            }
            catch (Exception exc)
            {
                // A file without the Opossum chunk still loads; the component then simply starts
                // with no links.
                MessageBox.Show("Deserialization failed, probably due to a failed save or crash OpossumData" + Environment.NewLine + exc.ToString());
            }
            
            // Check if opossum data exists, if not probably due to save error / crash. User can restart optimization.
            if (opossumReader != null)
            {
                
                // Get variable count
                try
                {
                    // Each list is read independently, so a failure in one list keeps whatever
                    // items were added before the exception and leaves the other lists untouched.
                    int tmpVariableCount = opossumReader.GetInt32(VariableCountLabel);
                    for (int i = 0; i < tmpVariableCount; i++)
                    {
                        VariableGuids.Add(opossumReader.GetGuid(VariableLabel, i));
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Deserialization failed, probably due to a failed save or crash variable" + Environment.NewLine + exc.ToString());
               }


                // Get simulator count
                try
                {
                    int tmpSimulatorCount = opossumReader.GetInt32(SimulatorCountLabel);
                    for (int i = 0; i < tmpSimulatorCount; i++)
                    {
                        SimulatorGuids.Add(opossumReader.GetGuid(SimulatorLabel, i));
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Deserialization failed, probably due to a failed save or crash simulator" + Environment.NewLine + exc.ToString());
                }
                
                // Get objective count
                try
                {
                    int tmpObjectiveCount = opossumReader.GetInt32(ObjectiveCountLabel);
                    for (int i = 0; i < tmpObjectiveCount; i++)
                    {
                        ObjectiveGuids.Add(opossumReader.GetGuid(ObjectiveLabel, i));
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Deserialization failed, probably due to a failed save or crash objective" + Environment.NewLine + exc.ToString());
                }
                
                try
                {
                    optimizationType = (OptimizationType)opossumReader.GetInt32(OptimizationTypeLabel);
                }
                catch (Exception)
                {
                    // Files without this value, or with an unreadable one, fall back to Undefined
                    // instead of failing the read.
                    optimizationType = OptimizationType.Undefined;
                }
                
                try
                {
                    resultSerializationStatus = (ResultSerializationStatus)opossumReader.GetInt32(ResultSerializationStatusLabel);
                }
                catch (Exception)
                {
                    resultSerializationStatus = ResultSerializationStatus.Undefined;
                }
                
                // Get Points
                try
                {
                    PointsCount = opossumReader.GetInt32(PointsCountLabel);
                }
                catch (Exception)
                {
                    // With PointsCount 0 no points are rebuilt, and Points keeps its previous
                    // value.
                    PointsCount = 0;
                }

                try
                {
                    NumberOfObjectives = opossumReader.GetInt32(NumberOfObjectivesLabel);
                }
                catch (Exception)
                {
                    NumberOfObjectives = 0;
                }

                // The stored objective count, not the number of objective Guids, decides which
                // point format is read. A count of 0 skips point loading entirely.
                if (NumberOfObjectives > 1)
                {
                    // The hypervolume convergence plot is switched on only for loaded results with
                    // more than one objective.
                    IsHypervolumeDisplayed = true;
                    if (PointsCount > 0)
                    {
                        Dictionary<IList<decimal>, IList<double>> tmpPoints = new Dictionary<IList<decimal>, IList<double>>();
                        for (int i = 0; i < PointsCount; i++)
                        {
                            string[] tmpParameterStringList = null;
                            List<decimal> tmpParameterList = new List<decimal>();
                            List<double> tmpObjectiveList = new List<double>();
                            try
                            {
                                // Parsed in the invariant culture that Write uses, so "1.5" is
                                // 1.5 whatever the current culture is.
                                tmpParameterStringList = opossumReader.GetString(ParameterListLabel, i).Split(',');
                                for (int j = 0; j < tmpParameterStringList.Count(); j++)
                                {
                                    tmpParameterList.Add(Convert.ToDecimal(tmpParameterStringList[j], CultureInfo.InvariantCulture));
                                }
                            }
                            catch (Exception)
                            {
                                // Any unreadable index ends the loading loop, so only the points
                                // before it are kept.
                                break;
                            }
                            
                            try
                            {
                                tmpObjectiveList = opossumReader.GetDoubleArray(ObjectiveListLabel, i).ToList();
                            }
                            catch (Exception)
                            {
                                break;
                            }
                            try
                            {
                                // List keys compare by reference, so two points with equal
                                // parameter values are both kept rather than rejected as
                                // duplicates.
                                tmpPoints.Add(tmpParameterList, tmpObjectiveList);
                            }
                            catch (Exception)
                            {
                                break;
                            }
                        }
                        try
                        {
                            // Changed to deep copy, so that points cannot be manipulated afterwards.
                            Points = DeepCopyUtility.deepCopyMultipleObjective(tmpPoints);
                        }
                        catch (Exception)
                        {
                        }
                    }


                }
                else if (NumberOfObjectives == 1)
                {
                    IsHypervolumeDisplayed = false;
                    if (PointsCount > 0)
                    {
                        Dictionary<IList<decimal>, IList<double>> tmpPoints = new Dictionary<IList<decimal>, IList<double>>();
                        for (int i = 0; i < PointsCount; i++)
                        {
                            string[] tmpParameterStringList = null;
                            List<decimal> tmpParameterList = new List<decimal>();
                            double tmpObjectiveValue = 0;
                            try
                            {
                                // This parses the same comma-joined form that Write produces, for
                                // example "0.5,2" becomes 0.5 and 2.
                                tmpParameterStringList = opossumReader.GetString(ParameterListLabel, i).Split(',');
                                for (int j = 0; j < tmpParameterStringList.Count(); j++)
                                {
                                    tmpParameterList.Add(Convert.ToDecimal(tmpParameterStringList[j], CultureInfo.InvariantCulture));
                                }
                            }
                            catch (Exception)
                            {
                                break;
                            }
                            
                            try
                            {
                                tmpObjectiveValue = opossumReader.GetDouble(ObjectiveValueLabel, i);
                            }
                            catch (Exception)
                            {
                                break;
                            }

                            try
                            {
                                // Each single objective value is wrapped in a one-element list, so
                                // Points has the same shape in both formats.
                                tmpPoints.Add(tmpParameterList, new List<double> { tmpObjectiveValue });
                            }
                            catch (Exception)
                            {
                                break;
                            }
                        }

                        try
                        {
                            // Changed to deep copy, so that points cannot be manipulated afterwards.
                            Points = DeepCopyUtility.deepCopySingleObjective(tmpPoints);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // After any read that finds the chunk, the result is marked as loaded from the
                // file. Write then keeps the stored counts rather than asking the optimizer.
                resultSerializationStatus = ResultSerializationStatus.ResultLoadedFromFile;
            }
            // Base data is read after the Opossum chunk, in the same order that Write uses.
            return base.Read(reader);
        }



    }


}
