// Stand-in of the host's kernel: a document of objects that recomputes them on NewSolution, with
// components, parameters and sliders whose values flow along their wires.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Types
{
    public class GH_Number
    {
        public GH_Number(double value) { Value = value; }
        public double Value { get; }
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Grasshopper.Kernel.Data
{
    /// <summary>The data a parameter holds (a flat list in this stand-in).</summary>
    public class GH_Structure<T> : List<T> { }
}

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public enum GH_Exposure { primary, secondary, tertiary, quarternary, quinary, senary, septenary, hidden }

    public interface IGH_DocumentObject
    {
        Guid ComponentGuid { get; }
        Guid InstanceGuid { get; }
        string Name { get; }
        string NickName { get; set; }
        IGH_Attributes Attributes { get; set; }
        GH_Document OnPingDocument();
    }

    public interface IGH_Attributes
    {
        IGH_DocumentObject DocObject { get; }
        IGH_Attributes Parent { get; set; }
        PointF Pivot { get; set; }
        RectangleF Bounds { get; set; }
        bool Selected { get; set; }
        PointF InputGrip { get; }
        PointF OutputGrip { get; }
        void ExpireLayout();
        void PerformLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        bool IsPickRegion(PointF point);
        bool IsTooltipRegion(PointF point);
        void SetupTooltip(PointF point, GH_TooltipDisplayEventArgs e);
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e);
    }

    public interface IGH_Param : IGH_DocumentObject
    {
        List<IGH_Param> Sources { get; }
        GH_Structure<object> VolatileData { get; }
        void AddSource(IGH_Param source);
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool SetData(int index, object data);
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        private GH_Document _document;

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            InstanceGuid = Guid.NewGuid();
        }

        public string Name { get; }
        public string NickName { get; set; }
        public string Description { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public abstract Guid ComponentGuid { get; }
        public Guid InstanceGuid { get; private set; }
        protected virtual Bitmap Icon => null;
        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        public IGH_Attributes Attributes
        {
            get
            {
                if (m_attributes == null)
                    CreateAttributes();
                return m_attributes;
            }
            set { m_attributes = value; }
        }

        public abstract void CreateAttributes();

        public void NewInstanceGuid() => InstanceGuid = Guid.NewGuid();

        public virtual GH_Document OnPingDocument() => _document;

        internal void SetDocument(GH_Document document) => _document = document;

        /// <summary>
        /// Only the name is appended to the document's UndoEvents list, and nothing is kept when
        /// there is no document; the host records an undo action that can later be undone.
        /// </summary>
        public void RecordUndoEvent(string name) => OnPingDocument()?.UndoEvents.Add(name);

        /// <summary>
        /// Write and Read store and restore nothing in this stub and just return true, whereas the
        /// host's versions write and read the object's own data, such as its instance id and
        /// nickname.
        /// </summary>
        public virtual bool Write(GH_IWriter writer) => true;

        public virtual bool Read(GH_IReader reader) => true;

        /// <summary>Computes this object once per solution, after whatever it depends on.</summary>
        internal void Compute(HashSet<GH_DocumentObject> done)
        {
            if (done.Add(this))
                ComputeData(done);
        }

        internal abstract void ComputeData(HashSet<GH_DocumentObject> done);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled = true)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, click) { Enabled = enabled };
            menu.Items.Add(item);
            return item;
        }

        public static void Menu_AppendSeparator(ToolStrip menu) => menu.Items.Add(new ToolStripSeparator());
    }

    public abstract class GH_Param : GH_DocumentObject, IGH_Param
    {
        protected GH_Param(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        /// <summary>The component this parameter belongs to; null for a floating parameter.</summary>
        public GH_Component Owner { get; internal set; }
        public List<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public GH_Structure<object> VolatileData { get; } = new GH_Structure<object>();

        public void AddSource(IGH_Param source) => Sources.Add(source);

        public override GH_Document OnPingDocument() => Owner?.OnPingDocument() ?? base.OnPingDocument();

        public override void CreateAttributes() => m_attributes = new GH_FloatingParamAttributes(this);

        internal override void ComputeData(HashSet<GH_DocumentObject> done)
        {
            if (Owner != null && Owner.Params.Output.Contains(this))
            {
                Owner.Compute(done);
                return;
            }
            VolatileData.Clear();
            foreach (IGH_Param source in Sources)
            {
                (source as GH_DocumentObject)?.Compute(done);
                VolatileData.AddRange(source.VolatileData);
            }
        }
    }

    public class Param_Number : GH_Param
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("e21cbea8-ea17-4092-a46f-c05af9f7bbc1");
    }

    public class Param_GenericObject : GH_Param
    {
        public Param_GenericObject() : base("Generic Data", "Data", "Contains a collection of generic data", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("dfbcd5c1-4d6f-4de2-8f80-b6ec41d60f17");
    }

    public class GH_ComponentParamServer : IEnumerable<IGH_Param>
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
        public IEnumerator<IGH_Param> GetEnumerator() => Input.Concat(Output).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class GH_ParamManager
    {
        private readonly GH_Component _owner;
        private readonly List<IGH_Param> _target;

        protected GH_ParamManager(GH_Component owner, List<IGH_Param> target)
        {
            _owner = owner;
            _target = target;
        }

        /// <summary>
        /// The description and access arguments are ignored and name is not applied, so the
        /// parameter keeps the Name from its own constructor; the host's manager sets name,
        /// description and access on the new parameter.
        /// </summary>
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(new Param_Number(), name, nickname);

        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(new Param_GenericObject(), name, nickname);

        private int Add(GH_Param param, string name, string nickname)
        {
            param.Owner = _owner;
            param.NickName = nickname;
            param.Attributes = new GH_Attributes(param);
            _target.Add(param);
            return _target.Count - 1;
        }
    }

    public class GH_InputParamManager : GH_ParamManager
    {
        public GH_InputParamManager(GH_Component owner) : base(owner, owner.Params.Input) { }
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        public GH_OutputParamManager(GH_Component owner) : base(owner, owner.Params.Output) { }
    }

    public abstract class GH_Component : GH_DocumentObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public string Message { get; set; }
        public bool Locked { get; set; }
        public bool Hidden { get; set; }
        public virtual bool Obsolete => false;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        /// <summary>
        /// Locked is not consulted, so a locked component still solves here, unlike in the host,
        /// where a locked component is disabled and not computed.
        /// </summary>
        internal override void ComputeData(HashSet<GH_DocumentObject> done)
        {
            foreach (GH_Param input in Params.Input)
                input.Compute(done);
            foreach (IGH_Param output in Params.Output)
                output.VolatileData.Clear();
            // SolveInstance runs once per solution and reads only the first item of each input;
            // the host calls it once per iteration when inputs hold several items.
            SolveInstance(new DataAccess(this));
        }

        private class DataAccess : IGH_DataAccess
        {
            private readonly GH_Component _component;

            public DataAccess(GH_Component component) { _component = component; }

            public bool GetData<T>(int index, ref T destination)
            {
                object item = _component.Params.Input[index].VolatileData.FirstOrDefault();
                if (item is GH_Number number)
                    item = number.Value;
                if (item == null)
                    return false;
                destination = (T)Convert.ChangeType(item, typeof(T));
                return true;
            }

            public bool SetData(int index, object data)
            {
                GH_Structure<object> target = _component.Params.Output[index].VolatileData;
                // Each SetData call replaces the output's contents, so an output holds at most one
                // item; in the host, SetData adds one item per iteration.
                target.Clear();
                target.Add(data is double || data is int || data is decimal ? new GH_Number(Convert.ToDouble(data)) : data);
                return true;
            }
        }
    }

    public class GH_Document
    {
        public List<IGH_DocumentObject> Objects { get; } = new List<IGH_DocumentObject>();

        /// <summary>The document's file; null while it is unsaved.</summary>
        public string FilePath { get; set; }

        public string DisplayName => FilePath == null ? "unnamed" : Path.GetFileNameWithoutExtension(FilePath);

        /// <summary>The names of the undo events recorded so far.</summary>
        public List<string> UndoEvents { get; } = new List<string>();

        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            (obj as GH_DocumentObject)?.SetDocument(this);
            Objects.Add(obj);
            obj.Attributes.PerformLayout();
            if (update)
                NewSolution(false);
            return true;
        }

        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
        {
            foreach (IGH_DocumentObject obj in Objects)
            {
                if (obj.InstanceGuid == id)
                    return obj;
                if (!topLevelOnly && obj is GH_Component component)
                {
                    IGH_Param param = component.Params.FirstOrDefault(p => p.InstanceGuid == id);
                    if (param != null)
                        return param;
                }
            }
            return null;
        }

        public IGH_Attributes FindAttribute(Guid id) => FindObject(id, false)?.Attributes;

        /// <summary>
        /// Recomputes every object synchronously, each after the objects it is wired from, then
        /// repaints the active canvas.
        /// </summary>
        public void NewSolution(bool expireAllObjects)
        {
            // expireAllObjects is ignored, and every object is recomputed on every call, whereas
            // the host recomputes only expired objects unless asked to expire all of them.
            HashSet<GH_DocumentObject> done = new HashSet<GH_DocumentObject>();
            foreach (GH_DocumentObject obj in Objects.OfType<GH_DocumentObject>())
                obj.Compute(done);
            Instances.InvalidateCanvas();
        }
    }

    public static class GH_Convert
    {
        public static Rectangle ToRectangle(RectangleF rectangle) => Rectangle.Round(rectangle);
    }
}

namespace Grasshopper.Kernel.Special
{
    public class GH_NumberSlider : GH_Param
    {
        public static readonly Guid SliderGuid = new Guid("606569ac-e4c1-43aa-be0c-adaf070bb4ad");
        private decimal _value;

        public GH_NumberSlider() : base("Number Slider", "Slider", "Numeric slider for single values", "Params", "Input") { }

        public override Guid ComponentGuid => SliderGuid;
        /// <summary>
        /// Minimum, Maximum, DecimalPlaces and Value sit on the slider itself in this stub; the
        /// host's GH_NumberSlider keeps them on its Slider property.
        /// </summary>
        public decimal Minimum { get; set; }
        public decimal Maximum { get; set; } = 1;
        public int DecimalPlaces { get; set; } = 3;

        /// <summary>Kept within Minimum..Maximum and rounded to DecimalPlaces.</summary>
        public decimal Value
        {
            get { return _value; }
            set { _value = Math.Round(Math.Min(Maximum, Math.Max(Minimum, value)), DecimalPlaces, MidpointRounding.AwayFromZero); }
        }

        internal override void ComputeData(HashSet<GH_DocumentObject> done)
        {
            VolatileData.Clear();
            VolatileData.Add(new GH_Number((double)Value));
        }
    }
}
