/*
 * Lets the user link an object to the optimization component by dragging a wire from one of its
 * grips. While the mouse moves, the wire is drawn from the press point to the pointer on every
 * canvas repaint. On release, the object under the pointer is looked up and the link list for that
 * grip is edited. Each edit is recorded as an undo event first. The three sealed subclasses differ
 * only in which of the owner's lists they edit, their undo texts and, for variables, which objects
 * qualify.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Drags a wire from one of the component's grips and links the object it is released over:
    /// with no key that object becomes the grip's only link, Shift adds it, Control removes it.
    /// </summary>
    internal abstract class Linker : GH_AbstractInteraction
    {
        private readonly OptimizationComponent _owner;
        private readonly List<Guid> _links;
        private readonly string _setEvent;
        private readonly string _addEvent;
        private readonly string _removeEvent;
        /// <summary>
        /// End of the wire in canvas coordinates. It starts at the press point, so the first drawn
        /// wire has zero length.
        /// </summary>
        private PointF _pointer;

        protected Linker(GH_Canvas canvas, GH_CanvasMouseEvent e, OptimizationComponent owner, List<Guid> links, string setEvent, string addEvent, string removeEvent)
            : base(canvas, e)
        {
            _owner = owner;
            // This is the owner's own list, not a copy, so every edit below changes the
            // component's links directly.
            _links = links;
            _setEvent = setEvent;
            _addEvent = addEvent;
            _removeEvent = removeEvent;
            _pointer = e.CanvasLocation;
            // The wire is drawn after the canvas objects, so it lies on top of them. The handler
            // is removed again on mouse-up.
            canvas.CanvasPostPaintObjects += RenderWire;
        }

        protected virtual bool Qualifies(IGH_DocumentObject docobj)
        {
            return true;
        }

        private void RenderWire(GH_Canvas sender)
        {
            using (Pen pen = new Pen(Color.Black, 2.0f))
                sender.Graphics.DrawLine(pen, MouseDownLocation, _pointer);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            _pointer = e.CanvasLocation;
            // Forces a repaint so RenderWire draws the wire to the new pointer.
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            sender.CanvasPostPaintObjects -= RenderWire;
            GH_Document doc = _owner.OnPingDocument();
            // Takes the last object in document order whose pick region holds the release point,
            // skipping the owner so that a release on the component itself links nothing. A
            // missing document also gives null.
            IGH_DocumentObject target = doc?.Objects.LastOrDefault(obj => obj != _owner && obj.Attributes.IsPickRegion(e.CanvasLocation));
            if (target != null && Qualifies(target))
            {
                // Modifiers must match exactly, so Control+Shift together falls to the default
                // case and replaces all links with the target.
                switch (e.Modifiers)
                {
                    case Keys.Control:
                        // The undo event is recorded even when the target was not linked and
                        // Remove changes nothing.
                        _owner.RecordUndoEvent(_removeEvent);
                        _links.Remove(target.InstanceGuid);
                        break;
                    case Keys.Shift:
                        _owner.RecordUndoEvent(_addEvent);
                        // Shift never adds a duplicate, so a list holds each object at most once.
                        if (!_links.Contains(target.InstanceGuid))
                            _links.Add(target.InstanceGuid);
                        break;
                    default:
                        _owner.RecordUndoEvent(_setEvent);
                        _links.Clear();
                        _links.Add(target.InstanceGuid);
                        break;
                }
                // The component's layout is recomputed so its display reflects the changed links.
                _owner.Attributes.ExpireLayout();
            }
            Instances.InvalidateCanvas();
            // Release ends the interaction whether or not anything was linked.
            return GH_ObjectResponse.Release;
        }
    }

    internal sealed class VariablesLinker : Linker
    {
        public VariablesLinker(GH_Canvas canvas, GH_CanvasMouseEvent e, OptimizationComponent owner)
            : base(canvas, e, owner, owner.VariableGuids, Resources.OpossumComponent_UndoEvents_SetVariable,
                Resources.OpossumComponent_UndoEvents_AddVariable, Resources.OpossumComponent_UndoEvents_RemoveVariable)
        {
        }

        /// <summary>
        /// The rule of VariablesMenu's sliderOnlyCriterion.
        /// </summary>
        protected override bool Qualifies(IGH_DocumentObject docobj)
        {
            // Only number sliders and objects whose component id equals the GenePool resource id
            // can become variables. Any other target is ignored without an undo event.
            return docobj.ComponentGuid == GH_NumberSlider.SliderGuid || docobj.ComponentGuid == new Guid(Resources.OpossumAttribs_ComponentGuids_GenePool);
        }
    }

    internal sealed class ObjectiveLinker : Linker
    {
        public ObjectiveLinker(GH_Canvas canvas, GH_CanvasMouseEvent e, OptimizationComponent owner)
            : base(canvas, e, owner, owner.ObjectiveGuids, Resources.OpossumComponent_UndoEvents_SetObjective,
                Resources.OpossumComponent_UndoEvents_AddObjective, Resources.OpossumComponent_UndoEvents_RemoveObjective)
        {
        }
    }

    internal sealed class SimulatorLinker : Linker
    {
        public SimulatorLinker(GH_Canvas canvas, GH_CanvasMouseEvent e, OptimizationComponent owner)
            : base(canvas, e, owner, owner.SimulatorGuids, Resources.OpossumComponent_UndoEvents_SetSimulator,
                Resources.OpossumComponent_UndoEvents_AddSimulator, Resources.OpossumComponent_UndoEvents_RemoveSimulator)
        {
        }
    }
}
