/*
 * Tests the component's canvas attributes and its save format inside a TestHost. Drawing is
 * checked by painting the canvas into a bitmap and sampling pixels. Saving is checked by a Write
 * to a GH_Chunk and a Read into a new component, done twice: first with two objectives, then with
 * one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using GH_IO.Serialization;
using Opossum2_0_Proto_A;
using Xunit;

namespace Opossum.Tests
{
    public class ComponentTests
    {
        [Fact]
        public void AttributesLayOutAndRenderOnTheCanvas()
        {
            using (TestHost host = new TestHost())
            using (Bitmap bitmap = new Bitmap(700, 400))
            {
                // Painting the whole canvas lays out and renders the attributes, and Bounds, the
                // grip and both pixel checks are read only after it.
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    host.Canvas.PaintOn(graphics);
                OpComponentAttributes attributes = host.Attributes;
                Assert.Equal(new RectangleF(260, 260, 100, 40), attributes.Bounds);
                // The grip sits on the left edge, 10 units below the top: x 260 equals Bounds.X,
                // and y 270 is 260 + 10.
                Assert.Equal(new PointF(260, 270), attributes.VariablesGrip);
                // The capsule's blue fill inside the component, off the labels.
                Color inside = bitmap.GetPixel(350, 265);
                // Pixel (350, 265) lies inside the bounds, which span x 260 to 360 and y 260 to
                // 300.
                Assert.True(inside.B > inside.R, inside.ToString());
                // The wire from the objective grip to f1 is drawn in green.
                Assert.Contains(Enumerable.Range(300, 60).SelectMany(y => Enumerable.Range(300, 200).Select(x => bitmap.GetPixel(x, y))),
                    c => c.G > c.R + 20 && c.G > c.B + 20);
            }
        }

        [Fact]
        public void WriteAndReadKeepLinksTypeAndPoints()
        {
            // Saved and read under a culture with a decimal comma, before any window has set its own.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the current culture writes 1.5 as "1,5", so the round trip fails if
            // Write or Read formats or parses with it.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (TestHost host = new TestHost(2))
                {
                    OptimizationComponent source = host.Component;
                    source.SimulatorGuids.Add(host.Free.InstanceGuid);
                    source.optimizationType = OptimizationType.Maximize;
                    source.resultSerializationStatus = ResultSerializationStatus.ResultObtainedFromOptimizer;
                    // The objective links are read into GhInOut before Write, and the
                    // single-objective case below calls SetOutput again after changing them.
                    source.GhInOut_Instantiate();
                    source.GhInOut.SetOutput();
                    source.Points = new Dictionary<IList<decimal>, IList<double>>
                    {
                        { new List<decimal> { 1.5m, 2 }, new List<double> { 3, 4 } },
                        { new List<decimal> { -0.25m, 7 }, new List<double> { 5, 6 } },
                    };
                    GH_Chunk multi = new GH_Chunk();
                    Assert.True(source.Write(multi));

                    OptimizationComponent copy = new OptimizationComponent();
                    copy.Read(multi);
                    Assert.Equal(source.VariableGuids, copy.VariableGuids);
                    Assert.Equal(source.ObjectiveGuids, copy.ObjectiveGuids);
                    Assert.Equal(source.SimulatorGuids, copy.SimulatorGuids);
                    Assert.Equal(OptimizationType.Maximize, copy.optimizationType);
                    // Saved as obtained from the optimizer, the status comes back as loaded from
                    // file.
                    Assert.Equal(ResultSerializationStatus.ResultLoadedFromFile, copy.resultSerializationStatus);
                    Assert.Equal(2, copy.NumberOfObjectives);
                    // The keys print with a point despite de-DE. The objective values are whole
                    // numbers, so their joined text has no decimal separator that could differ.
                    Assert.Equal(new[] { "1.5,2:3,4", "-0.25,7:5,6" }, copy.Points.Select(p => Parsing.Decimals2String(p.Key) + ":" + string.Join(",", p.Value)));

                    // Single objective: only the first objective value of each point is kept.
                    source.ObjectiveGuids.RemoveAt(1);
                    source.GhInOut.SetOutput();
                    GH_Chunk single = new GH_Chunk();
                    source.Write(single);
                    // Reading into the same copy replaces its links and points: one objective guid
                    // remains, not three, and each point keeps only its first value.
                    copy.Read(single);
                    Assert.Single(copy.ObjectiveGuids);
                    Assert.Equal(1, copy.NumberOfObjectives);
                    Assert.Equal(new[] { "1.5,2:3", "-0.25,7:5" }, copy.Points.Select(p => Parsing.Decimals2String(p.Key) + ":" + string.Join(",", p.Value)));
                }
            }
            finally
            {
                // Restores the culture so that later tests run under the original one.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
