/*
 * Exercises ChainlinkDesignPanel on a 300 by 300 TestPanel by rendering into bitmaps and searching
 * pixel rectangles for colours. Draw refreshes the chainlink drawing before Redraw, because Redraw
 * otherwise shows the stored BitmapOnPanel. Paint renders any drawing call into a fresh bitmap.
 * Centre maps a wale or course index to its pixel at zoom 1 with the view at its origin, and most
 * pixel checks rest on it. Other tests check view ranges, zoom clamping, mouse-state moves and how
 * often ViewChanged is raised.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TCClr.Data;
using TexTricotControls.Forms;
using Xunit;

namespace TexTricotControls.Tests
{
    /// <summary>
    /// The jobs of <see cref="ChainlinkDesignPanel"/>, on a 300 by 300 panel at zoom 1: the
    /// canvas is 297 pixels wide and a grid cell 20, so wale w and course c centre at
    /// (287 - 20w, 287 - 20c).
    /// </summary>
    public class PanelTests
    {
        /// <summary>
        /// Fixes the panel's size and exposes the protected OnMouseMove so tests can move the mouse
        /// without a window.
        /// </summary>
        private class TestPanel : ChainlinkDesignPanel
        {
            public TestPanel()
            {
                Size = new Size(300, 300);
            }

            public void MoveMouse(int x, int y)
            {
                // No button, no clicks and no wheel delta: only the position matters.
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
            }
        }

        private static int Centre(int index)
        {
            // Index 0 centres at 287 and index 14 at 7; from index 15 the centre falls off the
            // canvas.
            return 287 - 20 * index;
        }

        private static Bitmap Paint(ChainlinkDesignPanel panel, Action<Graphics> paint)
        {
            // A new bitmap each time, so no pixels are shared between drawings.
            var bitmap = new Bitmap(panel.Width, panel.Height);
            using (var g = Graphics.FromImage(bitmap))
            {
                paint(g);
            }
            return bitmap;
        }

        private static Bitmap Draw(ChainlinkDesignPanel panel)
        {
            panel.RefreshChainlink();
            return Paint(panel, panel.Redraw);
        }

        /// <summary>
        /// Bounds are inclusive and clamped to the bitmap. ARGB values are compared because Color
        /// equality also compares how a colour was named.
        /// </summary>
        private static bool Has(Bitmap bitmap, Color color, int left, int top, int right, int bottom)
        {
            for (int x = Math.Max(0, left); x <= Math.Min(bitmap.Width - 1, right); x++)
            {
                for (int y = Math.Max(0, top); y <= Math.Min(bitmap.Height - 1, bottom); y++)
                {
                    if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb()) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the column of wale w holds the colour.
        /// </summary>
        private static bool WaleHas(Bitmap bitmap, Color color, int wale)
        {
            // A column 15 pixels wide, narrower than the 20-pixel cell, so a neighbouring wale's
            // colour is not counted.
            return Has(bitmap, color, Centre(wale) - 7, 0, Centre(wale) + 7, bitmap.Height - 1);
        }

        private static TCBarEntry Bar(TCBarFace face, int index)
        {
            return new TCBarEntry { Face = face, Index = index };
        }

        /// <summary>
        /// A project of 40 courses whose yarns 0 to 3 are red, blue, lime and gold.
        /// </summary>
        private static TCProject NewProject()
        {
            // Yarns are added in this order, so their indices are 0 to 3.
            var project = new TCProject();
            project.Environment.Course = 40;
            foreach (var color in new[] { Color.Red, Color.Blue, Color.Lime, Color.Gold })
            {
                project.Yarns.Add(new TCYarn(color));
            }
            return project;
        }

        /// <summary>
        /// A project with a pillar chainlink 1-0/0-1, which keeps each wale's loops in its own column.
        /// </summary>
        private static TCProject NewPillarProject()
        {
            var project = NewProject();
            project.Chainlinks.Add(new TCChainlink(1, 0, 0, 1));
            return project;
        }

        [Fact]
        public void RedrawClearsTheCanvasAndDrawsTenByTenGridPoints()
        {
            // Distinct colours let background and both kinds of grid point be told apart.
            var panel = new TestPanel
            {
                CanvasBackgroundColor = Color.Navy,
                CanvasOddGridColor = Color.Red,
                CanvasEvenGridColor = Color.Yellow,
            };

            var bitmap = Draw(panel);

            // (5, 5) is between grid points, so it shows the background.
            Assert.Equal(Color.Navy.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
            // Looks in a 5 by 5 square around the point of wale and course.
            Func<int, int, Color, bool> pointAt = (wale, course, color) =>
                Has(bitmap, color, Centre(wale) - 2, Centre(course) - 2, Centre(wale) + 2, Centre(course) + 2);
            Assert.True(pointAt(0, 0, Color.Red));
            Assert.True(pointAt(0, 1, Color.Yellow));
            // Points reach wale 10 and course 9 but not wale 11 or course 10.
            Assert.True(pointAt(10, 9, Color.Yellow));
            Assert.False(pointAt(11, 0, Color.Red));
            Assert.False(pointAt(0, 10, Color.Red));
        }

        [Fact]
        public void AVisibleBarIsDrawnOnceFromItsStartPointInItsFirstYarn()
        {
            var project = NewProject();
            project.Chainlinks.Add(new TCChainlink(1, 0, 1, 2));
            // Thread yarn 1 is blue and comes first; yarn 0, red, is the second entry.
            project.GuideBars.AddBar(TCBarFace.Front, new TCTricotBar(0, 2,
                new TCTricotThread(1, 1, true), new TCTricotThread(1, 0, true)));
            var panel = new TestPanel();
            panel.SetProject(project);
            panel.AddVisibleList(Bar(TCBarFace.Front, 0));

            var bitmap = Draw(panel);

            // 1-0/1-2 works needles 0 to 2 from wale 2: wales 2 to 4, in blue only.
            Assert.True(Has(bitmap, Color.Blue, Centre(4) - 10, 0, Centre(2) + 10, 299));
            // The ±11 bounds close the ±10 window used above, so blue lies only over wales 2 to 4.
            Assert.False(Has(bitmap, Color.Blue, 0, 0, Centre(4) - 11, 299));
            Assert.False(Has(bitmap, Color.Blue, Centre(2) + 11, 0, 299, 299));
            // Without repeat only the first thread entry is drawn, so red never appears.
            Assert.False(Has(bitmap, Color.Red, 0, 0, 299, 299));
        }

        [Fact]
        public void ARepeatedBarIsDrawnAtEachThreadedWaleInItsYarn()
        {
            var project = NewPillarProject();
            // Auto calculation is off, so this hand-set width of 4 is used.
            project.GuideBars.CompleteNeedle_Front = 4;
            // Red on wale 0, blue on wale 1 and two empty wales fill the 4-wale repeat.
            project.GuideBars.AddBar(TCBarFace.Front, new TCTricotBar(0, 0,
                new TCTricotThread(1, 0, true), new TCTricotThread(1, 1, true), new TCTricotThread(2, 0, false)));
            var panel = new TestPanel();
            panel.SetProject(project);
            panel.AddVisibleList(Bar(TCBarFace.Front, 0));
            panel.AddRepeatList(Bar(TCBarFace.Front, 0));

            var bitmap = Draw(panel);

            // Wales 0 to 12 centre between 287 and 47, all on the canvas.
            for (int wale = 0; wale < 13; wale++)
            {
                Assert.Equal(wale % 4 == 0, WaleHas(bitmap, Color.Red, wale));
                Assert.Equal(wale % 4 == 1, WaleHas(bitmap, Color.Blue, wale));
            }
        }

        [Theory]
        [InlineData(TCBarFace.Front, 0, false, 3)]
        [InlineData(TCBarFace.Front, 0, true, 10)]
        [InlineData(TCBarFace.Pile, 0, false, 3)]
        [InlineData(TCBarFace.Pile, 1, false, 5)]
        public void TheRepeatWidthIsSetByHandOrCalculated(TCBarFace face, int index, bool auto, int width)
        {
            var project = NewPillarProject();
            var bars = project.GuideBars;
            bars.TricotAutoCalculate = auto;
            bars.CompleteNeedle_Front = 3;
            bars.CompleteNeedle_Back = 5;
            // Front bar 0, Pile bar 0 and Pile bar 1, each threaded 1 + 9 = 10 wales.
            foreach (var barFace in new[] { TCBarFace.Front, TCBarFace.Pile, TCBarFace.Pile })
            {
                bars.AddBar(barFace, new TCTricotBar(0, 0, new TCTricotThread(1, 0, true), new TCTricotThread(9, 0, false)));
            }
            var panel = new TestPanel();
            panel.SetProject(project);
            // The rows show: Front and Pile 0 use CompleteNeedle_Front, 3; Pile 1 uses
            // CompleteNeedle_Back, 5; with auto calculation the Front width is 10.
            panel.AddVisibleList(Bar(face, index));
            panel.AddRepeatList(Bar(face, index));

            var bitmap = Draw(panel);

            for (int wale = 0; wale < 13; wale++)
            {
                Assert.Equal(wale % width == 0, WaleHas(bitmap, Color.Red, wale));
            }
        }

        [Fact]
        public void AllFacesDrawsEveryBarAndReversesTheThreadsOfTheFaceNotShown()
        {
            var project = NewPillarProject();
            project.Environment.ProjectType = TCProjectType.BothFaceTricot;
            var bars = project.GuideBars;
            // Both widths are 8, more than the wales checked, so each colour appears once per
            // view.
            bars.CompleteNeedle_Front = 8;
            bars.CompleteNeedle_Back = 8;
            // Red on wale 1 from the front bar, then gold on wale 3 from the pile bar.
            bars.AddBar(TCBarFace.Front, new TCTricotBar(0, 1, new TCTricotThread(1, 0, true), new TCTricotThread(1, 0, false)));
            bars.AddBar(TCBarFace.Back, new TCTricotBar(0, 0, new TCTricotThread(1, 1, true), new TCTricotThread(1, 2, true)));
            bars.AddBar(TCBarFace.Pile, new TCTricotBar(0, 3, new TCTricotThread(1, 3, true)));
            var panel = new TestPanel();
            panel.SetProject(project);

            // The all-faces view is drawn from both sides with no chainlink refresh first.
            var front = Paint(panel, g => panel.RedrawAllFace(g, TCBarFace.Front));
            var back = Paint(panel, g => panel.RedrawAllFace(g, TCBarFace.Back));

            Assert.True(WaleHas(front, Color.Red, 1));
            Assert.True(WaleHas(front, Color.Gold, 3));
            // The back bar's threading, blue then lime, is read from the other side in the front view.
            Assert.True(WaleHas(front, Color.Lime, 0));
            Assert.False(WaleHas(front, Color.Blue, 0));
            // Seen from the back, the back bar's first thread, blue, is on wale 0 again.
            Assert.True(WaleHas(back, Color.Blue, 0));
            Assert.False(WaleHas(back, Color.Lime, 0));
        }

        [Fact]
        public void TheVisibleAndRepeatListsHoldEachEntryOnce()
        {
            var panel = new TestPanel();
            panel.AddVisibleList(Bar(TCBarFace.Back, 1));
            // Adding the same entry twice and removing it once leaves it absent, so the list holds
            // it once.
            panel.AddVisibleList(Bar(TCBarFace.Back, 1));
            panel.AddRepeatList(Bar(TCBarFace.Pile, 0));

            Assert.True(panel.IsVisibleContains(Bar(TCBarFace.Back, 1)));
            Assert.False(panel.IsVisibleContains(Bar(TCBarFace.Front, 1)));
            // The visible and repeat lists are separate.
            Assert.False(panel.IsRepeatContains(Bar(TCBarFace.Back, 1)));
            panel.RemoveVisibleList(Bar(TCBarFace.Back, 1));
            Assert.False(panel.IsVisibleContains(Bar(TCBarFace.Back, 1)));
            Assert.True(panel.IsRepeatContains(Bar(TCBarFace.Pile, 0)));
            panel.ClearRepeatList();
            Assert.False(panel.IsRepeatContains(Bar(TCBarFace.Pile, 0)));
        }

        [Fact]
        public void ZoomIsClampedSetsTheIntervalAndReclipsTheFocus()
        {
            var project = NewProject();
            project.Environment.Course = 50;
            var panel = new TestPanel();
            panel.SetProject(project);
            // The focus is pushed to its far corner so the zoom changes below must re-clip it.
            panel.SetViewFocusByMin(new PointF(1000, 1000));
            int changes = 0;
            panel.ViewChanged += () => changes++;

            // 10 clamps to 4, and the interval is 20 × 4 = 80.
            panel.Zoom = 10;
            Assert.Equal(4.0f, panel.Zoom);
            Assert.Equal(80, panel.GridInterval);

            // 0 clamps to 0.25, giving an interval of 5.
            panel.Zoom = 0;
            Assert.Equal(0.25f, panel.Zoom);
            Assert.Equal(5, panel.GridInterval);
            // 195 is 255 less 60, the width of a window four times the zoom-1 window of 15 cells;
            // all 50 courses fit, so y is 0.
            Assert.Equal(new PointF(195, 0), panel.ViewFocusGridMin);
            Assert.Equal(panel.ViewRangeGridMax.Width, panel.ViewFocusGridMax.X);
            // One change per Zoom set; the earlier SetViewFocusByMin ran before the handler was
            // added.
            Assert.Equal(2, changes);
        }

        [Fact]
        public void TheViewFocusMovesAndScrollsWithinTheProjectRange()
        {
            var project = NewProject();
            project.Environment.Course = 50;
            var panel = new TestPanel();
            panel.SetProject(project);
            int changes = 0;
            panel.ViewChanged += () => changes++;

            Assert.Equal(new SizeF(255, 50), panel.ViewRangeGridMax);
            panel.SetViewFocusByMin(new PointF(100, 10));
            Assert.Equal(new PointF(100, 10), panel.ViewFocusGridMin);
            // At zoom 1 the window spans 15 cells each way.
            Assert.Equal(new PointF(115, 25), panel.ViewFocusGridMax);

            panel.SetViewFocusByMin(new PointF(1000, -5));
            // 1000 clamps to 255 − 15 = 240 and -5 clamps to 0.
            Assert.Equal(new PointF(240, 0), panel.ViewFocusGridMin);

            // Pixels are divided by the 20-pixel interval: 40 gives 2 courses, and the large
            // negative x clamps to 0.
            panel.ScrollViewFocus(new PointF(-100000, 40));
            Assert.Equal(new PointF(0, 2), panel.ViewFocusGridMin);
            // One change for each of the three focus calls.
            Assert.Equal(3, changes);
        }

        [Fact]
        public void AMouseMoveGivesTheCellAndEdgeUnderIt()
        {
            var panel = new TestPanel();
            // With the focus at the origin, Centre's mapping holds.
            panel.SetViewFocusByMin(new PointF(0, 0));

            // x 245 lies in wale 2's cell, 237 to 257, and y 200 in course 4's, 197 to 217.
            panel.MoveMouse(245, 200);

            Assert.Equal(new Point(245, 200), panel.CanvasMousePoint);
            Assert.Equal(new Point(2, 4), panel.GridCellMousePoint);
            Assert.Equal(new Point(2, 4), panel.GetMouseFocus());
            Assert.Equal(new Point(3, 4), panel.GridEdgeMousePoint);
        }

        [Fact]
        public void ADraggedSelectionIsKeptAndDrawnAlwaysOrWhenTheMouseRectIsRefreshed()
        {
            var panel = new TestPanel();
            panel.MoveMouse(245, 200);
            panel.MouseState = ChainlinkDesignPanel.MouseRectState.CellArea;
            // (287 − 185) / 20 rounds down to 5 and (287 − 140) / 20 to 7.
            panel.MoveMouse(185, 140);
            Assert.Equal(new Point(5, 7), panel.GridCellAreaEnd);
            panel.MouseState = ChainlinkDesignPanel.MouseRectState.CellAreaSelected;
            // Once selected, moving the mouse leaves the selection's ends unchanged.
            panel.MoveMouse(20, 20);

            Assert.Equal(new Point(2, 4), panel.GridCellAreaBegin);
            Assert.Equal(new Point(5, 7), panel.GridCellAreaEnd);

            // The rectangle encloses cells (2, 4) to (5, 7): x from 177 to 257, y from 137 to 217.
            var bitmap = Draw(panel);
            // Points on the left, right and top edges of the rectangle are green.
            Assert.True(Has(bitmap, Color.Green, 177, 180, 177, 180));
            Assert.True(Has(bitmap, Color.Green, 257, 180, 257, 180));
            Assert.True(Has(bitmap, Color.Green, 200, 137, 200, 137));
            // The rectangle is drawn by default; turning this off hides it.
            panel.AlwaysRenderMouseRect = false;
            Assert.False(Has(Draw(panel), Color.Green, 0, 0, 299, 299));
            // A refresh shows it for the next drawing only, as the last check confirms.
            panel.RefreshMouseRect();
            Assert.True(Has(Draw(panel), Color.Green, 0, 0, 299, 299));
            Assert.False(Has(Draw(panel), Color.Green, 0, 0, 299, 299));
        }

        [Theory]
        [InlineData(new[] { "CellAreaSelected" }, "Cell")]
        [InlineData(new[] { "Edge", "CellArea" }, "Edge")]
        [InlineData(new[] { "Edge", "Cell" }, "Cell")]
        [InlineData(new[] { "CellArea", "Edge" }, "CellArea")]
        [InlineData(new[] { "CellArea", "Cell" }, "Cell")]
        [InlineData(new[] { "CellArea", "CellAreaSelected", "CellArea" }, "CellAreaSelected")]
        [InlineData(new[] { "CellArea", "CellAreaSelected", "Cell" }, "Cell")]
        public void TheMouseStateMovesOnlyAsItsSwitchAllows(string[] requests, string expected)
        {
            var panel = new TestPanel();
            // The rows show that Cell is reached from every state, CellAreaSelected only from
            // CellArea, and that Edge and CellArea refuse moves to each other.
            foreach (var request in requests)
            {
                // InlineData holds strings, so the names must match the enum's members.
                panel.MouseState = (ChainlinkDesignPanel.MouseRectState)Enum.Parse(typeof(ChainlinkDesignPanel.MouseRectState), request);
            }
            Assert.Equal(expected, panel.MouseState.ToString());
        }

        [Fact]
        public void AResizeRenewsTheBufferAndRaisesViewChanged()
        {
            var panel = new TestPanel();
            int changes = 0;
            panel.ViewChanged += () => changes++;

            panel.Size = new Size(320, 240);

            // The buffer follows the new size and one ViewChanged is raised.
            Assert.Equal(new Size(320, 240), panel.BitmapOnPanel.Size);
            Assert.Equal(1, changes);

            // A panel folded to zero width or height keeps its last buffer, so a Redraw still works.
            panel.Size = new Size(0, 240);
            panel.Size = new Size(320, 0);
            panel.RefreshChainlink();
            // The fresh TestPanel only sizes the target bitmap; the resized panel's Redraw draws
            // into it.
            Paint(new TestPanel(), panel.Redraw);
            // The zero-size resizes raise no ViewChanged.
            Assert.Equal(1, changes);
        }

        [Fact]
        public void TheSnailDiffShiftsAChainlinkByItsIndex()
        {
            var project = NewProject();
            // Two unused chainlinks push the bar's chainlink to index 2.
            project.Chainlinks.Add(new TCChainlink(0, 0));
            project.Chainlinks.Add(new TCChainlink(0, 0));
            project.Chainlinks.Add(new TCChainlink(1, 0, 1, 2));
            project.GuideBars.AddBar(TCBarFace.Front, new TCTricotBar(2, 2, new TCTricotThread(1, 0, true)));
            // The offset is switched off explicitly for the plain drawing.
            var panel = new TestPanel { UseSnailDiff = false };
            panel.SetProject(project);
            panel.AddVisibleList(Bar(TCBarFace.Front, 0));
            var plain = Draw(panel);

            panel.UseSnailDiff = true;
            var shifted = Draw(panel);

            // Chainlink 2 is offset by one pixel on each axis, drawn one pixel left and up.
            int red = 0;
            // Starting at 1 keeps x − 1 and y − 1 inside the bitmap.
            for (int x = 1; x < 300; x++)
            {
                for (int y = 1; y < 300; y++)
                {
                    if (plain.GetPixel(x, y).ToArgb() != Color.Red.ToArgb()) continue;
                    red++;
                    Assert.Equal(Color.Red.ToArgb(), shifted.GetPixel(x - 1, y - 1).ToArgb());
                }
            }
            // Enough red pixels must have been compared for the shift check to mean something.
            Assert.True(red > 100);
        }

        [Fact]
        public void RedrawShowsBitmapOnPanelUntilTheChainlinkIsRefreshed()
        {
            var panel = new TestPanel();
            var bitmap = new Bitmap(300, 300);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Magenta);
            }

            // A magenta bitmap stands in the panel's buffer before any chainlink refresh.
            panel.BitmapOnPanel = bitmap;

            Assert.Equal(Color.Magenta.ToArgb(), Paint(panel, panel.Redraw).GetPixel(150, 150).ToArgb());
            // After RefreshChainlink the buffer is redrawn, so the magenta is gone.
            Assert.NotEqual(Color.Magenta.ToArgb(), Draw(panel).GetPixel(150, 150).ToArgb());
        }
    }
}
