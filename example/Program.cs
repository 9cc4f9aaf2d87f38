/*
 * Builds a small both-face project with four tricot guide bars and hands it to a
 * ChainlinkDesignPanel that fills the form. The constructor makes each bar visible and wires the
 * panel's paint, view and mouse events. Most handlers end in RepaintMouse or RefreshAll, and these
 * end with Invalidate so that Panel_Paint runs. Panel_Paint draws either the panel's normal view
 * or, after the A key, all faces seen from mFace. Keys scroll the view by one grid cell, switch
 * each bar's visibility or repeat, and change the view and mouse modes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TCClr.Data;
using TexTricotControls.Forms;

namespace ChainlinkExample
{
    /// <summary>
    /// Hosts a <see cref="ChainlinkDesignPanel"/> on a small project. The keys are listed in the README.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Created with the form so the constructor can configure it before it is added to
        /// Controls.
        /// </summary>
        private readonly ChainlinkDesignPanel mPanel = new ChainlinkDesignPanel();
        /// <summary>
        /// The order of these entries is the key order: D1 to D4 and F1 to F4 index this array by
        /// their offset from D1 and F1. Front 0 and 1, Back 0 and Pile 0 match the bars
        /// CreateProject adds.
        /// </summary>
        private readonly TCBarEntry[] mBars;
        /// <summary>
        /// When true, Panel_Paint uses RedrawAllFace instead of the panel's own Redraw; the A key
        /// flips it.
        /// </summary>
        private bool mAllFaces;
        /// <summary>
        /// The face the all-faces view is seen from; the F key swaps only between Front and Back,
        /// so Pile is never chosen.
        /// </summary>
        private TCBarFace mFace = TCBarFace.Front;

        public MainForm()
        {
            // The project exists before the bar entries, whose face and index must match the bars
            // it holds.
            var project = CreateProject();
            mBars = new[]
            {
                new TCBarEntry { Face = TCBarFace.Front, Index = 0 },
                new TCBarEntry { Face = TCBarFace.Front, Index = 1 },
                new TCBarEntry { Face = TCBarFace.Back, Index = 0 },
                new TCBarEntry { Face = TCBarFace.Pile, Index = 0 },
            };

            ClientSize = new Size(640, 480);
            mPanel.Dock = DockStyle.Fill;
            mPanel.SetProject(project);
            foreach (var bar in mBars)
            {
                mPanel.AddVisibleList(bar);
            }
            Controls.Add(mPanel);

            // Setting Zoom raises ViewChanged, as the panel tests check, so a wheel notch also
            // reaches RefreshAll through the ViewChanged handler.
            mPanel.Paint += Panel_Paint;
            mPanel.ViewChanged += RefreshAll;
            mPanel.MouseMove += (s, e) => RepaintMouse();
            mPanel.MouseDown += Panel_MouseDown;
            mPanel.MouseUp += Panel_MouseUp;
            // The wheel is taken on the form, not the panel; each notch steps the zoom by a
            // quarter, and the panel clamps it to 0.25 to 4.
            MouseWheel += (s, e) => mPanel.Zoom += e.Delta > 0 ? 0.25f : -0.25f;
            // Redraw shows the stored BitmapOnPanel until RefreshChainlink runs, so the chainlinks
            // are drawn once before the first paint.
            RefreshAll();
        }

        /// <summary>
        /// A both-face project with two front bars, one back bar and one pile bar.
        /// </summary>
        private static TCProject CreateProject()
        {
            var project = new TCProject();
            project.Environment.Course = 60;
            project.Environment.ProjectType = TCProjectType.BothFaceTricot;
            // With auto calculation the front repeat is the least common multiple of 1 + 1 = 2 and
            // 2 + 2 = 4, so 4 wales, and the back repeat is 1 + 2 = 3.
            project.GuideBars.TricotAutoCalculate = true;

            var yarns = project.Yarns;
            // Add returns consecutive indices, so red to gold are yarns 0 to 4 and the chainlinks
            // below are 0 to 3.
            int red = yarns.Add(new TCYarn(Color.Red));
            int white = yarns.Add(new TCYarn(Color.White));
            int blue = yarns.Add(new TCYarn(Color.DodgerBlue));
            int lime = yarns.Add(new TCYarn(Color.Lime));
            int gold = yarns.Add(new TCYarn(Color.Gold));

            var chainlinks = project.Chainlinks;
            var bars = project.GuideBars;
            // Lapping 1-0/1-2 from wale 0, threaded red and white on alternate wales.
            bars.AddBar(TCBarFace.Front, new TCTricotBar(chainlinks.Add(new TCChainlink(1, 0, 1, 2)), 0,
                new TCTricotThread(1, red, true), new TCTricotThread(1, white, true)));
            // Lapping 1-0/2-3 from wale 1, two blue threaded wales then two empty ones.
            bars.AddBar(TCBarFace.Front, new TCTricotBar(chainlinks.Add(new TCChainlink(1, 0, 2, 3)), 1,
                new TCTricotThread(2, blue, true), new TCTricotThread(2, blue, false)));
            // Back bar 0-1/1-0 from wale 0: one lime threaded wale, then two empty.
            bars.AddBar(TCBarFace.Back, new TCTricotBar(chainlinks.Add(new TCChainlink(0, 1, 1, 0)), 0,
                new TCTricotThread(1, lime, true), new TCTricotThread(2, lime, false)));
            // Pile lapping 2-2/0-0 has X1 equal to X2 on each course, so each course is linear;
            // gold on every other wale from wale 2.
            bars.AddBar(TCBarFace.Pile, new TCTricotBar(chainlinks.Add(new TCChainlink(2, 2, 0, 0)), 2,
                new TCTricotThread(1, gold, true), new TCTricotThread(1, gold, false)));
            return project;
        }

        private void RefreshAll()
        {
            mPanel.RefreshChainlink();
            RepaintMouse();
        }

        /// <summary>
        /// Repaints the mouse rectangle and shows the cell under the mouse and the selection.
        /// </summary>
        private void RepaintMouse()
        {
            // Marks the mouse rectangle for the next redraw, so it shows even if
            // AlwaysRenderMouseRect is off.
            mPanel.RefreshMouseRect();
            mPanel.Invalidate();
            // The title is the only place the example shows the mouse cell, state and selection.
            Text = string.Format("Cell {0}  {1}  Selection {2} - {3}", mPanel.GridCellMousePoint, mPanel.MouseState,
                mPanel.GridCellAreaBegin, mPanel.GridCellAreaEnd);
        }

        private void Panel_Paint(object sender, PaintEventArgs e)
        {
            // Redraw clears the canvas itself; the all-faces path clears here first with the same
            // background colour.
            if (mAllFaces)
            {
                e.Graphics.Clear(mPanel.CanvasBackgroundColor);
                mPanel.RedrawAllFace(e.Graphics, mFace);
            }
            else
            {
                mPanel.Redraw(e.Graphics);
            }
        }

        private void Panel_MouseDown(object sender, MouseEventArgs e)
        {
            // Left press starts an area drag and right press goes back to a single cell. The panel
            // refuses some moves: from Edge a CellArea request is ignored, and after a finished
            // selection a new left press keeps CellAreaSelected.
            if (e.Button == MouseButtons.Left)
            {
                mPanel.MouseState = ChainlinkDesignPanel.MouseRectState.CellArea;
            }
            else if (e.Button == MouseButtons.Right)
            {
                mPanel.MouseState = ChainlinkDesignPanel.MouseRectState.Cell;
            }
            RepaintMouse();
        }

        private void Panel_MouseUp(object sender, MouseEventArgs e)
        {
            // Left release fixes the selection; if the state is Cell, the panel ignores the
            // CellAreaSelected request and stays Cell.
            if (e.Button == MouseButtons.Left)
            {
                mPanel.MouseState = ChainlinkDesignPanel.MouseRectState.CellAreaSelected;
                RepaintMouse();
            }
        }

        /// <summary>
        /// Handled keys refresh and return true so the form does not process them further; others
        /// go to the base class.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // One grid cell in pixels: 20 at zoom 1, 80 at zoom 4. ScrollViewFocus takes pixels,
            // so each arrow key moves one cell.
            int step = mPanel.GridInterval;
            switch (keyData)
            {
                case Keys.Left:
                    // Left adds a positive step because wale numbers grow towards the left of the
                    // canvas; Up likewise moves to higher courses, drawn higher.
                    mPanel.ScrollViewFocus(new PointF(step, 0));
                    break;
                case Keys.Right:
                    mPanel.ScrollViewFocus(new PointF(-step, 0));
                    break;
                case Keys.Up:
                    mPanel.ScrollViewFocus(new PointF(0, step));
                    break;
                case Keys.Down:
                    mPanel.ScrollViewFocus(new PointF(0, -step));
                    break;
                case Keys.D1:
                case Keys.D2:
                case Keys.D3:
                case Keys.D4:
                    // D1 to D4 are consecutive key values, so the offset is 0 to 3; pressing one
                    // switches that bar's visibility.
                    var shown = mBars[keyData - Keys.D1];
                    if (mPanel.IsVisibleContains(shown))
                    {
                        mPanel.RemoveVisibleList(shown);
                    }
                    else
                    {
                        mPanel.AddVisibleList(shown);
                    }
                    break;
                case Keys.F1:
                case Keys.F2:
                case Keys.F3:
                case Keys.F4:
                    // F1 to F4 switch whether the bar is drawn repeated over its repeat width.
                    var repeated = mBars[keyData - Keys.F1];
                    if (mPanel.IsRepeatContains(repeated))
                    {
                        mPanel.RemoveRepeatList(repeated);
                    }
                    else
                    {
                        mPanel.AddRepeatList(repeated);
                    }
                    break;
                case Keys.A:
                    mAllFaces = !mAllFaces;
                    break;
                case Keys.F:
                    mFace = mFace == TCBarFace.Front ? TCBarFace.Back : TCBarFace.Front;
                    break;
                case Keys.S:
                    // Switches the per-chainlink offset in drawing that the panel tests check.
                    mPanel.UseSnailDiff = !mPanel.UseSnailDiff;
                    break;
                case Keys.E:
                    // Switches between Edge and Cell; from CellArea the panel refuses the Edge
                    // request.
                    mPanel.MouseState = mPanel.MouseState == ChainlinkDesignPanel.MouseRectState.Edge
                        ? ChainlinkDesignPanel.MouseRectState.Cell : ChainlinkDesignPanel.MouseRectState.Edge;
                    break;
                default:
                    return base.ProcessCmdKey(ref msg, keyData);
            }
            // Runs after every handled key so changes in bars, modes or focus appear at once.
            RefreshAll();
            return true;
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
