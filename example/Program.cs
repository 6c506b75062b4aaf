// The example host: it does the host's part and no more. It builds a document with two number
// sliders, a small model computing two numbers from them, two number parameters fed by the model
// (the objectives a user would link) and an optimization component, then runs the editor.
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Opossum2_0_Proto_A;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        GH_Document doc = new GH_Document();
        GH_NumberSlider x = new GH_NumberSlider { NickName = "x", Minimum = -5, Maximum = 5, DecimalPlaces = 2, Value = 3 };
        GH_NumberSlider y = new GH_NumberSlider { NickName = "y", Minimum = 0, Maximum = 10, DecimalPlaces = 0, Value = 8 };
        ExampleModel model = new ExampleModel();
        model.Params.Input[0].AddSource(x);
        model.Params.Input[1].AddSource(y);
        Param_Number f1 = new Param_Number { NickName = "f1" };
        Param_Number f2 = new Param_Number { NickName = "f2" };
        f1.AddSource(model.Params.Output[0]);
        f2.AddSource(model.Params.Output[1]);
        OptimizationComponent opossum = new OptimizationComponent();
        Place(doc, x, 40, 60);
        Place(doc, y, 40, 120);
        Place(doc, model, 260, 80);
        Place(doc, f1, 440, 60);
        Place(doc, f2, 440, 120);
        Place(doc, opossum, 260, 260);
        doc.NewSolution(false);

        GH_Canvas canvas = new GH_Canvas { Dock = DockStyle.Fill, Document = doc };
        GH_DocumentEditor editor = new GH_DocumentEditor();
        editor.Controls.Add(canvas);
        Instances.DocumentEditor = editor;
        Instances.ActiveCanvas = canvas;
        Application.Run(editor);
    }

    private static void Place(GH_Document doc, IGH_DocumentObject obj, float x, float y)
    {
        obj.Attributes.Pivot = new PointF(x, y);
        doc.AddObject(obj, false);
    }
}

/// <summary>Two objectives with different optima: f1 = (x - 1)^2 + (y - 4)^2, f2 = (x + 1)^2 + (y - 6)^2.</summary>
public class ExampleModel : GH_Component
{
    public ExampleModel() : base("Example model", "Model", "Two numbers from x and y", "Maths", "Script") { }

    public override Guid ComponentGuid => new Guid("b1d7c9a4-3e52-4f8b-9a06-5c2e71d4f3b8");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddNumberParameter("x", "x", "First variable", GH_ParamAccess.item);
        pManager.AddNumberParameter("y", "y", "Second variable", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddNumberParameter("f1", "f1", "First objective", GH_ParamAccess.item);
        pManager.AddNumberParameter("f2", "f2", "Second objective", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        double x = 0, y = 0;
        if (!DA.GetData(0, ref x) || !DA.GetData(1, ref y))
            return;
        DA.SetData(0, (x - 1) * (x - 1) + (y - 4) * (y - 4));
        DA.SetData(1, (x + 1) * (x + 1) + (y - 6) * (y - 6));
    }
}
