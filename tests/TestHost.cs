/*
 * Builds a small Grasshopper document for the tests and tears down every form they open. TestHost
 * wires two sliders into ExampleModel, sends its two outputs into number parameters, places every
 * object, solves once, and registers its canvas and editor as the active ones. It can also link
 * the sliders and some objectives to the optimization component. TestCanvas exposes painting, and
 * Ui runs the message loop while answering message boxes and recording their text.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Opossum2_0_Proto_A;

namespace Opossum.Tests
{
    /// <summary>
    /// A stand-in document as the example builds it: sliders x (two decimals, -5..5) and y (integer,
    /// 0..10), the example's model computing f1 = (x-1)^2 + (y-4)^2 and f2 = (x+1)^2 + (y-6)^2 into
    /// two number parameters, a free number parameter and an optimization component, on an editor
    /// and canvas.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        public readonly GH_Document Doc = new GH_Document();
        public readonly GH_NumberSlider X = new GH_NumberSlider { NickName = "x", Minimum = -5, Maximum = 5, DecimalPlaces = 2, Value = 3 };
        public readonly GH_NumberSlider Y = new GH_NumberSlider { NickName = "y", Minimum = 0, Maximum = 10, DecimalPlaces = 0, Value = 8 };
        public readonly Param_Number F1 = new Param_Number { NickName = "f1" };
        public readonly Param_Number F2 = new Param_Number { NickName = "f2" };
        public readonly Param_Number Free = new Param_Number { NickName = "free" };
        public readonly OptimizationComponent Component = new OptimizationComponent();
        public readonly TestCanvas Canvas;
        public readonly GH_DocumentEditor Editor = new GH_DocumentEditor();

        /// <param name="objectives">How many of f1, f2 to link; 0 links no variables either.</param>
        public TestHost(int objectives = 1)
        {
            // A WindowsFormsSynchronizationContext queues work posted from other threads onto this
            // thread's message loop, where Application.DoEvents in Ui.PumpUntil runs it.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            ExampleModel model = new ExampleModel();
            model.Params.Input[0].AddSource(X);
            model.Params.Input[1].AddSource(Y);
            F1.AddSource(model.Params.Output[0]);
            F2.AddSource(model.Params.Output[1]);
            Place(X, 40, 60);
            Place(Y, 40, 120);
            Place(model, 260, 80);
            Place(F1, 440, 60);
            Place(F2, 440, 120);
            Place(Free, 440, 200);
            Place(Component, 260, 260);
            // One solution is computed after all objects are added, since Place adds each one
            // without recomputing.
            Doc.NewSolution(false);
            Canvas = new TestCanvas { Document = Doc, Size = new Size(700, 400) };
            Editor.Controls.Add(Canvas);
            // Code that looks up the active editor or canvas through Instances finds this host's
            // editor and canvas.
            Instances.DocumentEditor = Editor;
            Instances.ActiveCanvas = Canvas;
            if (objectives > 0)
            {
                Component.VariableGuids.AddRange(new[] { X.InstanceGuid, Y.InstanceGuid });
                // Take limits the links to the requested number, so 1 links f1 only and 2 links
                // both. The free parameter is never linked.
                Component.ObjectiveGuids.AddRange(new[] { F1.InstanceGuid, F2.InstanceGuid }.Take(objectives));
            }
            // This static flag persists across every test in the process, so each run uses the
            // expert settings the tests assign.
            OptimizationLoop.BolUseExpertSettings = true;
        }

        private void Place(IGH_DocumentObject obj, float x, float y)
        {
            obj.Attributes.Pivot = new PointF(x, y);
            Doc.AddObject(obj, false);
        }

        public OpComponentAttributes Attributes
        {
            get
            {
                // The layout is refreshed before the attributes are cast and returned, so their
                // bounds match the component's current state.
                Component.Attributes.PerformLayout();
                return (OpComponentAttributes)Component.Attributes;
            }
        }

        public static PointF Centre(IGH_DocumentObject obj)
        {
            RectangleF b = obj.Attributes.Bounds;
            // For bounds at (10, 20) with size 100 × 40, the centre is (60, 40).
            return new PointF(b.X + b.Width / 2, b.Y + b.Height / 2);
        }

        public static GH_CanvasMouseEvent Mouse(PointF at, MouseButtons button = MouseButtons.Left, Keys keys = Keys.None)
        {
            return new GH_CanvasMouseEvent(button, at, keys);
        }

        /// <summary>
        /// Returns null when no form of type T is open. SingleOrDefault throws if there is more
        /// than one.
        /// </summary>
        public T Open<T>() where T : Form => Application.OpenForms.OfType<T>().SingleOrDefault();

        public void Dispose()
        {
            // OpenForms is copied to a list first, because closing a form removes it from the
            // collection being looped over.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Close();
            Editor.Dispose();
        }
    }

    internal class TestCanvas : GH_Canvas
    {
        /// <summary>
        /// The clip rectangle covers the whole canvas, so the canvas paints everything onto the
        /// given Graphics.
        /// </summary>
        public void PaintOn(Graphics graphics) => OnPaint(new PaintEventArgs(graphics, new Rectangle(Point.Empty, Size)));
    }

    /// <summary>Pumps the UI thread and presses OK on the loop's message boxes, as a user would, keeping what they said.</summary>
    internal static class Ui
    {
        public static readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
        /// <summary>
        /// Reads the private text field of the nested MessageBoxForm type, because a shown message
        /// box exposes no public way to get its message.
        /// </summary>
        private static readonly FieldInfo MessageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        public static void PumpUntil(Func<bool> done, int seconds = 120)
        {
            // The deadline bounds the whole wait, with 120 seconds by default. Past it, a
            // TimeoutException ends the test instead of letting it hang.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException();
                Application.DoEvents();
                // Open forms are snapshotted before BeginInvoke queues the actions, because
                // clicking a button closes the box and changes OpenForms.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                    box.BeginInvoke(new Action(() =>
                    {
                        Messages.Enqueue((string)MessageText.GetValue(box));
                        // The first button is clicked, which answers each box as OK would. Its
                        // text has already been queued in Messages, where tests read the last
                        // entry.
                        box.Controls.OfType<Button>().First().PerformClick();
                    }));
                Thread.Sleep(10);
            }
        }
    }
}
