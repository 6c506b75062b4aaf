/*
 * Tests linking by dragging from the component's grips: a drag from the variables grip links
 * sliders, and one from the objective grip links number parameters. A plain release sets the list
 * to the target alone, Shift adds the target and Control removes it, each as a named undo event.
 * The tests also cover the variables context menu, opened by a right-click and driven through
 * reflection.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Opossum2_0_Proto_A;
using Xunit;

namespace Opossum.Tests
{
    public class LinkerTests
    {
        /// <summary>Presses on a grip, drags over the target and lets go there.</summary>
        private static void Drag(TestHost host, PointF grip, IGH_DocumentObject target, Keys keys = Keys.None)
        {
            // Mouse-down on the grip must start an interaction on the canvas. The move and the
            // release over the target finish it, leaving no interaction active.
            host.Attributes.RespondToMouseDown(host.Canvas, TestHost.Mouse(grip));
            Assert.NotNull(host.Canvas.ActiveInteraction);
            PointF to = TestHost.Centre(target);
            host.Canvas.HandleMouseMove(TestHost.Mouse(to, MouseButtons.Left, keys));
            host.Canvas.HandleMouseUp(TestHost.Mouse(to, MouseButtons.Left, keys));
            Assert.Null(host.Canvas.ActiveInteraction);
        }

        [Fact]
        public void VariablesGripLinksSlidersOnly()
        {
            using (TestHost host = new TestHost(0))
            {
                Drag(host, host.Attributes.VariablesGrip, host.X);
                Assert.Equal(new[] { host.X.InstanceGuid }, host.Component.VariableGuids);
                // A number parameter is not a slider, so this drag leaves the list as it was.
                Drag(host, host.Attributes.VariablesGrip, host.F1);
                Assert.Equal(new[] { host.X.InstanceGuid }, host.Component.VariableGuids);
                Drag(host, host.Attributes.VariablesGrip, host.Y, Keys.Shift);
                Assert.Equal(new[] { host.X.InstanceGuid, host.Y.InstanceGuid }, host.Component.VariableGuids);
                Drag(host, host.Attributes.VariablesGrip, host.X, Keys.Control);
                Assert.Equal(new[] { host.Y.InstanceGuid }, host.Component.VariableGuids);
                Drag(host, host.Attributes.VariablesGrip, host.X);
                Assert.Equal(new[] { host.X.InstanceGuid }, host.Component.VariableGuids);
                // Five drags give four undo events, because the refused drag to F1 records none.
                Assert.Equal(new[] { "Set variable", "Add variable", "Remove variable", "Set variable" }, host.Doc.UndoEvents);
            }
        }

        [Fact]
        public void ObjectiveGripLinksNumberParameters()
        {
            using (TestHost host = new TestHost(0))
            {
                Drag(host, host.Attributes.ObjectiveGrip, host.F1);
                Drag(host, host.Attributes.ObjectiveGrip, host.F2, Keys.Shift);
                Assert.Equal(new[] { host.F1.InstanceGuid, host.F2.InstanceGuid }, host.Component.ObjectiveGuids);
                // A release over empty canvas changes nothing.
                host.Attributes.RespondToMouseDown(host.Canvas, TestHost.Mouse(host.Attributes.ObjectiveGrip));
                // The press alone starts the interaction, and releasing at (650, 380) ends it
                // without touching the links.
                host.Canvas.HandleMouseUp(TestHost.Mouse(new PointF(650, 380)));
                Assert.Equal(2, host.Component.ObjectiveGuids.Count);
            }
        }

        [Fact]
        public void VariablesMenuSkipsADeletedSliderAndLetsGoOfTheCanvasOnClosing()
        {
            using (TestHost host = new TestHost(1))
            {
                // The menu is built with X gone from the document, so it has to skip that slider.
                host.Doc.Objects.Remove(host.X);
                // Mono's own call for a click outside an open menu, which closes it.
                MethodInfo clickElsewhere = typeof(ToolStripManager).GetMethod("FireAppClicked", BindingFlags.NonPublic | BindingFlags.Static);
                // This private GH_Canvas field is non-null while the menu holds the canvas and
                // must return to null once the menu closes.
                FieldInfo postPaint = typeof(GH_Canvas).GetField("CanvasPostPaintObjects", BindingFlags.NonPublic | BindingFlags.Instance);
                // Two rounds show that the menu opens again after it has been closed.
                for (int i = 0; i < 2; i++)
                {
                    RectangleF box = host.Attributes.VariablesBox;
                    // A right-click at the centre of the variables box opens the menu.
                    host.Attributes.RespondToMouseDown(host.Canvas, TestHost.Mouse(new PointF(box.X + box.Width / 2, box.Y + box.Height / 2), MouseButtons.Right));
                    Assert.NotNull(postPaint.GetValue(host.Canvas));
                    clickElsewhere.Invoke(null, null);
                    Assert.Null(postPaint.GetValue(host.Canvas));
                }
            }
        }

        [Fact]
        public void VariablesMenuAddsAndRemovesAllSliders()
        {
            using (TestHost host = new TestHost(0))
            {
                // VariablesMenu is a private nested type, so it is built from the attributes by
                // reflection and its handlers are called with a null sender.
                Type menuType = typeof(OpComponentAttributes).GetNestedType("VariablesMenu", BindingFlags.NonPublic);
                object menu = Activator.CreateInstance(menuType, host.Attributes);
                Action<string> click = name => menuType.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { null, EventArgs.Empty });
                click("MenuAddAllLinks");
                Assert.Equal(new[] { host.X.InstanceGuid, host.Y.InstanceGuid }, host.Component.VariableGuids);
                click("MenuRemoveAllLinks");
                Assert.Empty(host.Component.VariableGuids);
            }
        }
    }
}
