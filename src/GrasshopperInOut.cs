using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// The bridge between an OptimizationComponent and its document: it gathers the linked sliders
    /// (variables) and objectives, sets the sliders for a trial and reads the objectives back.
    /// </summary>
    public class GrasshopperInOut
    {
        /// <summary>
        /// File name of the solver's saved state, written beside the document.
        /// </summary>
        public static string ModelName = "Opossum_model.dat";

        private readonly List<GH_NumberSlider> _sliders = new List<GH_NumberSlider>();
        private readonly List<IGH_DocumentObject> _objectives = new List<IGH_DocumentObject>();
        private readonly List<IGH_DocumentObject> _simulators = new List<IGH_DocumentObject>();

        public List<double> hypervolumeValueList = new List<double>();
        public double hypervolumeValue;
        public double hypervolumeMinValue;
        public double hypervolumeMaxValue;

        public GrasshopperInOut(OptimizationComponent component)
        {
            OptimizationComponent = component;
        }

        public OptimizationComponent OptimizationComponent { get; }

        public List<Variable> Variables { get; } = new List<Variable>();

        public int ObjectiveN => _objectives.Count;

        /// <summary>
        /// Picks the single- or multi-objective preset list.
        /// </summary>
        public bool IsMultiObjective => ObjectiveN > 1;

        public bool isMultipleObjective { get; private set; }

        public bool isHypervolumeDisplayed { get; private set; }

        public void SetIsMultipleObjective(bool value) => isMultipleObjective = value;

        public void SetIsHypervolumeDisplayed(bool value) => isHypervolumeDisplayed = value;

        private GH_Document Document => OptimizationComponent.OnPingDocument();

        /// <summary>
        /// Folder of the plug-in assembly; the solvers sit in its Solvers subfolder.
        /// </summary>
        public string ComponentFolder => Path.GetDirectoryName(typeof(GrasshopperInOut).Assembly.Location);

        /// <summary>
        /// The document's file path, null while it is unsaved.
        /// </summary>
        public string DocumentPath => Document?.FilePath;

        public string DocumentName => Document?.DisplayName;

        /// <summary>
        /// Folder of the document's file, or the user's documents folder while it is unsaved.
        /// </summary>
        public string FileFolder => DocumentPath == null
            ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            : Path.GetDirectoryName(DocumentPath);

        private List<IGH_DocumentObject> FindObjects(IEnumerable<Guid> guids)
        {
            GH_Document doc = Document;
            if (doc == null)
                return new List<IGH_DocumentObject>();
            return guids.Select(id => doc.FindObject(id, false)).Where(obj => obj != null).ToList();
        }

        /// <summary>
        /// Turns every linked number slider into a Variable, in VariableGuids order.
        /// </summary>
        public bool SetInputs()
        {
            _sliders.Clear();
            _sliders.AddRange(FindObjects(OptimizationComponent.VariableGuids).OfType<GH_NumberSlider>());
            Variables.Clear();
            foreach (GH_NumberSlider slider in _sliders)
                Variables.Add(new Variable(slider.Minimum, slider.Maximum, slider.DecimalPlaces == 0));
            return Variables.Count > 0;
        }

        public bool SetOutput()
        {
            _objectives.Clear();
            _objectives.AddRange(FindObjects(OptimizationComponent.ObjectiveGuids));
            return ObjectiveN > 0;
        }

        /// <summary>
        /// This version links no simulator, so none found is fine.
        /// </summary>
        public bool SetSimulators()
        {
            _simulators.Clear();
            _simulators.AddRange(FindObjects(OptimizationComponent.SimulatorGuids));
            return true;
        }

        /// <summary>
        /// The current number of each objective, in order; NaN for one that holds none.
        /// </summary>
        public List<double> GetObjectiveValues()
        {
            return _objectives
                .Select(obj => (obj as IGH_Param)?.VolatileData.OfType<GH_Number>().FirstOrDefault()?.Value ?? double.NaN)
                .ToList();
        }

        /// <summary>
        /// Sets the variable sliders to the parameters (Variables order) and recomputes the
        /// document, so that GetObjectiveValues reads the objectives of these parameters.
        /// </summary>
        public void SetSliderValues(IList<decimal> parameters)
        {
            for (int i = 0; i < _sliders.Count && i < parameters.Count; i++)
                _sliders[i].Value = parameters[i];
            Document?.NewSolution(false);
        }

        /// <summary>
        /// Each variable slider's value scaled into 0..1 by its bounds.
        /// </summary>
        public decimal[] GetNormalizedSliderValues()
        {
            return _sliders
                .Select(s => s.Maximum == s.Minimum ? 0m : (s.Value - s.Minimum) / (s.Maximum - s.Minimum))
                .ToArray();
        }
    }
}
