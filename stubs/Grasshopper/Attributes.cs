// Stand-in of the host's object attributes: pivot, bounds, selection, layout and plain drawing.
using System.Drawing;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>Attributes with no drawing of their own (a component's parameters use them).</summary>
    public class GH_Attributes : IGH_Attributes
    {
        private bool _layoutValid;

        public GH_Attributes(IGH_DocumentObject owner) { DocObject = owner; }

        public IGH_DocumentObject DocObject { get; }
        public IGH_Attributes Parent { get; set; }
        public PointF Pivot { get; set; }
        public RectangleF Bounds { get; set; }
        public bool Selected { get; set; }
        public virtual PointF InputGrip => new PointF(Bounds.Left, Bounds.Top + Bounds.Height / 2);
        public virtual PointF OutputGrip => new PointF(Bounds.Right, Bounds.Top + Bounds.Height / 2);

        public virtual void ExpireLayout() => _layoutValid = false;

        public void PerformLayout()
        {
            if (_layoutValid)
                return;
            Layout();
            _layoutValid = true;
        }

        protected virtual void Layout() { }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            PerformLayout();
            Render(canvas, canvas.Graphics, channel);
        }

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }

        public virtual bool IsPickRegion(PointF point) => Bounds.Contains(point);
        public virtual bool IsTooltipRegion(PointF point) => false;
        public virtual void SetupTooltip(PointF point, GH_TooltipDisplayEventArgs e) { }
        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignored;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignored;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignored;
        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignored;
    }

    /// <summary>A floating parameter or slider: a plain box with its name and value.</summary>
    public class GH_FloatingParamAttributes : GH_Attributes
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }

        protected override void Layout() => Bounds = new RectangleF(Pivot, new SizeF(120, 24));

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            IGH_Param param = (IGH_Param)DocObject;
            if (channel == GH_CanvasChannel.Wires)
                GH_ComponentAttributes.RenderSourceWires(graphics, param);
            if (channel != GH_CanvasChannel.Objects)
                return;
            graphics.FillRectangle(Selected ? Brushes.LightGreen : Brushes.WhiteSmoke, Bounds);
            graphics.DrawRectangle(Pens.Black, GH_Convert.ToRectangle(Bounds));
            string value = string.Join(", ", param.VolatileData);
            graphics.DrawString(param.NickName + ": " + value, GH_FontServer.Standard, Brushes.Black, Bounds, GH_TextRenderingConstants.NearCenter);
        }
    }

    public class GH_ComponentAttributes : GH_Attributes
    {
        protected RectangleF m_innerBounds;

        public GH_ComponentAttributes(GH_Component owner) : base(owner)
        {
            Owner = owner;
            foreach (IGH_Param param in owner.Params)
                param.Attributes.Parent = this;
        }

        public GH_Component Owner { get; }

        protected override void Layout()
        {
            int rows = System.Math.Max(2, System.Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            m_innerBounds = new RectangleF(Pivot, new SizeF(60, 20 * rows));
            LayoutInputParams(Owner, m_innerBounds);
            LayoutOutputParams(Owner, m_innerBounds);
            Bounds = LayoutBounds(Owner, m_innerBounds);
        }

        public static void LayoutInputParams(GH_Component owner, RectangleF componentBox) =>
            LayoutColumn(owner.Params.Input.ToArray(), componentBox, componentBox.Left - 30);

        public static void LayoutOutputParams(GH_Component owner, RectangleF componentBox) =>
            LayoutColumn(owner.Params.Output.ToArray(), componentBox, componentBox.Right);

        private static void LayoutColumn(IGH_Param[] parameters, RectangleF componentBox, float left)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                float height = componentBox.Height / parameters.Length;
                parameters[i].Attributes.Bounds = new RectangleF(left, componentBox.Top + i * height, 30, height);
            }
        }

        public static RectangleF LayoutBounds(GH_Component owner, RectangleF bounds)
        {
            foreach (IGH_Param param in owner.Params)
                bounds = RectangleF.Union(bounds, param.Attributes.Bounds);
            return bounds;
        }

        /// <summary>Draws the wires that feed a parameter from its sources.</summary>
        internal static void RenderSourceWires(Graphics graphics, IGH_Param param)
        {
            foreach (IGH_Param source in param.Sources)
                graphics.DrawLine(Pens.DimGray, source.Attributes.OutputGrip, param.Attributes.InputGrip);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
            {
                foreach (IGH_Param param in Owner.Params.Input)
                    RenderSourceWires(graphics, param);
            }
            if (channel != GH_CanvasChannel.Objects)
                return;
            using (GH_Capsule capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Normal))
                capsule.Render(graphics, Selected, Owner.Locked, Owner.Hidden);
            graphics.DrawString(Owner.NickName, GH_FontServer.Standard, Brushes.Black, m_innerBounds, GH_TextRenderingConstants.CenterCenter);
            foreach (IGH_Param param in Owner.Params)
                graphics.DrawString(param.NickName, GH_FontServer.Standard, Brushes.Black, param.Attributes.Bounds, GH_TextRenderingConstants.CenterCenter);
        }
    }
}
