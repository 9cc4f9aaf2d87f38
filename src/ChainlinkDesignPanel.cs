using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using TCClr.Data;
using TexTricotControls.Utils;

namespace TexTricotControls.Forms
{
    /// <summary>
    /// Represents a <see cref="DoubleBufferPanel"/> to design chainlinks.
    /// </summary>
    public partial class ChainlinkDesignPanel : DoubleBufferPanel
    {
        /**
         * ステートチャート
         * 
         * (init) 上方外
         * IN-CELL -> 上方内
         * IN-EDGE -> 上方内
         * IN-AREA -> 上方内
         * Leave   -> 上方外
         * 上方内 (IN-CELL) -> 上方内のセル上状態
         * 上方内 (IN-EDGE) -> 上方内の辺上状態
         * 上方内 (IN-AREA) -> 上方内の領域状態
         * 上方内 (Leave)   -> 上方外
         * 上方内のセル上状態 (Click)
         * 上方内のセル上状態 (LeftDown) -> 領域の頂点を固定したセル選択状態
         */

        // 毛羽画像
        private Bitmap mChainlinkImageBuffer;

        private TCProject mProject;
        private List<TCBarEntry> mVisibleList;
        private List<TCBarEntry> mRepeatList;

        // グリッド間隔の基準値
        private const float GridIntervalFactor = 20.0f;

        // ノード半径の係数
        private const float NodeRadiusFactor = 0.25f;

        // ウェール本数上限値
        private const Int32 MaxWaleNumber = 255;

        // 現在表示中の面
        private TCBarFace mCurrentFace;

        #region Interface

        public ChainlinkDesignPanel()
        {
            InitializeComponent();

            if (null != mChainlinkImageBuffer) { mChainlinkImageBuffer.Dispose(); }
            // A Bitmap needs positive dimensions. This relies on the control having a non-zero
            // default size when constructed.
            mChainlinkImageBuffer = new Bitmap(this.Width, this.Height);

            mVisibleList = new List<TCBarEntry>();
            mRepeatList = new List<TCBarEntry>();
        }

        ~ChainlinkDesignPanel()
        {
            if (null != mChainlinkImageBuffer) { mChainlinkImageBuffer.Dispose(); }
        }

        /// <summary>
        /// user interface event <see cref="System.Windows.Forms.Control">System.Windows.Forms.Control</see>
        /// </summary>
        private void ChainlinkDesignPanel_Resize(object sender, EventArgs e)
        {
            // A zero-width or zero-height panel keeps its last bitmap, so Redraw can still use it.
            if (0 == this.Width || 0 == this.Height) return;
            if (null != mChainlinkImageBuffer) { mChainlinkImageBuffer.Dispose(); }
            mChainlinkImageBuffer = new Bitmap(this.Width, this.Height);

            // ViewChanged イベント発生
            if (null != ViewChanged) ViewChanged();
        }

        /// <summary>
        /// カンバス上のマウスカーソルの座標を更新します。
        /// </summary>
        private void ChainlinkDesignPanel_MouseMove(object sender, MouseEventArgs e)
        {
            CanvasMousePoint = new Point(e.X, e.Y);
        }

        /// <summary>
        /// Occurs when a widow is resize, a focus is a moved or a zoom is changed.
        /// </summary>
        public event ViewChangedHandler ViewChanged;

        #endregion

        #region Zoom

        /// <summary>
        /// A parameter:
        /// zooming ratio of focus view. This value is clipped by ZoomMin and ZoomMax.
        /// </summary>
        private float mZoom = 1.0f;

        /// <summary>
        /// A parameter:
        /// minimum of zooming ratio of focus view.
        /// </summary>
        private float mZoomMin = 0.25f;

        /// <summary>
        /// A parameter:
        /// maximum of zooming ratio of focus view.
        /// </summary>
        private float mZoomMax = 4.0f;

        /// <summary>
        /// A parameter:
        /// zooming ratio of focus view.
        /// This value is clipped by ZoomMin and ZoomMax.
        /// </summary>
        [Browsable(false)]
        public float Zoom 
        {
            get { return mZoom; }
            set { SetZoom(value); }
        }

        /// <summary>
        /// store zoom value, but clip to value between <see cref="ZoomMin"/> and <see cref="ZoomMax"/>
        /// </summary>
        private void SetZoom(float zoom)
        {
            // The zoom is clamped first and the focus is re-clipped afterwards. At the new
            // interval, the old pixel focus could otherwise show space past the project range.
            mZoom = zoom;
            if (mZoom < ZoomMin) { mZoom = ZoomMin; }
            if (mZoom > ZoomMax) { mZoom = ZoomMax; }

            var viewFocusMin = ViewFocusGridMin;
            var viewFocusMax = ViewFocusGridMax;
            var viewCourseMax = ViewRangeGridMax;

            var clippedViewFocus = viewFocusMin;
            if (viewCourseMax.Width < viewFocusMax.X)
            {
                clippedViewFocus.X = viewCourseMax.Width - viewFocusMax.X + viewFocusMin.X;
            }
            if (viewCourseMax.Height < viewFocusMax.Y)
            {
                clippedViewFocus.Y = viewCourseMax.Height - viewFocusMax.Y + viewFocusMin.Y;
            }

            SetViewFocusByMin(clippedViewFocus);
        }

        /// <summary>
        /// An result:
        /// raster bitmap of current local data.
        /// </summary>
        public Bitmap BitmapOnPanel
        {
            get { return mChainlinkImageBuffer; }
            set { mChainlinkImageBuffer = value; }
        }

        /// <summary>
        /// A parameter:
        /// minimum of zooming ratio of focus view.
        /// </summary>
        public float ZoomMin
        {
            get { return mZoomMin; }
            set { mZoomMin = value; }
        }

        /// <summary>
        /// A parameter:
        /// maximum of zooming ratio of focus view.
        /// </summary>
        public float ZoomMax
        {
            get { return mZoomMax; }
            set { mZoomMax = value; }
        }

        /// <summary>
        /// A result:
        /// The pixel number of grid interval (square edge).
        /// </summary>
        public int GridInterval
        {
            // Truncated to whole pixels. Example: zoom 0.25 gives an interval of 5.
            get { return (int)(Zoom * GridIntervalFactor); }
        }

        #endregion

        #region Mouse

        /// <summary>
        /// An result:
        /// The coordinates of mouse on canvas.
        /// </summary>
        private Point mMousePosition;

        /// <summary>
        /// A state variable:
        /// The enumeration of the state of mouse tracking rectangle.
        /// </summary>
        public enum MouseRectState
        {
            Cell,
            Edge,
            CellArea,
            CellAreaSelected
        }

        /// <summary>
        /// Sets the coordinates of mouse on canvas.
        /// </summary>
        [Browsable(false)]
        public Point CanvasMousePoint
        {
            get { return mMousePosition; }
            private set { mMousePosition = value; }
        }

        /// <summary>
        /// A result:
        /// The index of grid corresponding to the focusing node / cell.
        /// </summary>
        [Browsable(false)]
        public Point GridCellMousePoint
        {
            get { return GetMouseFocus(); }
        }

        /// <summary>
        /// A result:
        /// The index of grid corresponding to the focusing edge.
        /// </summary>
        [Browsable(false)]
        public Point GridEdgeMousePoint
        {
            // Shifting the mouse by half a cell snaps to the nearest cell boundary rather than the
            // cell itself.
            get { return GetMouseFocus(new PointF(-GridInterval * 0.5f, 0f)); }
        }

        /// <summary>
        /// A state variable:
        /// The internal member of MouseState.
        /// </summary>
        private MouseRectState mMouseRectState;

        /// <summary>
        /// A state variable:
        /// The enumeration of ...
        /// </summary>
        [Browsable(false)]
        public MouseRectState MouseState
        {
            get { return mMouseRectState; }
            set { SetMouseState(value); }
        }

        /// <summary>
        /// Sets a state of mouse point.
        /// </summary>
        private void SetMouseState(MouseRectState state)
        {
            // The transition is decided by the current state. Requests not listed are ignored, so
            // for example Edge cannot go straight to CellArea.
            switch(MouseState)
            {
                case MouseRectState.Cell:
                    // 上方内の左側でドラッグ操作開始 -> 白方のセル選択状態
                    if(state == MouseRectState.CellArea)
                    {
                        // The drag anchor is the canvas pixel, not the grid index. It maps to a
                        // different cell if the view scrolls or zooms during the drag.
                        mCellAreaBegin = CanvasMousePoint;
                        mMouseRectState = state;
                        break;
                    }
                    // 上方内の辺上でドラッグ操作開始 -> テンションノット辺を追加
                    if(state == MouseRectState.Edge && MouseState != MouseRectState.CellAreaSelected)
                    {
                        mMouseRectState = state;
                        break;
                    }
                    break;
                case MouseRectState.Edge:
                    // 上方内の辺 -> 上方内のセル
                    if(state == MouseRectState.Cell)
                    {
                        mMouseRectState = state;
                        break;
                    }
                    break;
                case MouseRectState.CellArea:
                    // ドラッグ操作終了 -> 白方の領域選択終了 (ステート保持)
                    if(state == MouseRectState.CellAreaSelected)
                    {
                        // The end point is frozen only when the selection completes. Until then
                        // GridCellAreaEnd follows the mouse.
                        mCellAreaEnd = CanvasMousePoint;
                        mMouseRectState = state;
                        break;
                    }
                    // 領域選択の中止 -> 上方内のセル
                    if(state == MouseRectState.Cell)
                    {
                        mMouseRectState = state;
                        break;
                    }
                    break;
                case MouseRectState.CellAreaSelected:
                    // 領域解除
                    if (state == MouseRectState.Cell)
                    {
                        mMouseRectState = state;
                    }
                    break;
            }
        }

        /// <summary>
        /// A result:
        /// The index of grid corresponding to the beginning of selected cell area.
        /// </summary>
        public Point GridCellAreaBegin
        {
            get { return GetGridCellAreaBegin(); }
        }

        /// <summary>
        /// Gets a <see cref="GridCellAreaBegin"/>.
        /// </summary>
        private Point GetGridCellAreaBegin()
        {
            var context = CreateRenderingContext();

            // Get a cell index at the point of mouse.
            return CanvasPointToGridCellIndex(mCellAreaBegin.X, mCellAreaBegin.Y, context.canvas, context.interval, context.viewFocus);
        }

        /// <summary>
        /// An internal member of GridCellAreaBegin.
        /// </summary>
        private Point mCellAreaBegin;

        /// <summary>
        /// A result:
        /// The index of grid corresponding to the ending of selected cell area.
        /// </summary>
        public Point GridCellAreaEnd
        {
            get { return GetGridCellAreaEnd(); }
        }

        /// <summary>
        /// Gets a <see cref="GridCellAreaEnd"/>.
        /// </summary>
        private Point GetGridCellAreaEnd()
        {
            var context = CreateRenderingContext();
            var end = mCellAreaEnd;

            // Correct a value of internal member.
            if(MouseState != MouseRectState.CellAreaSelected)
            {
                end = CanvasMousePoint;
            }

            // Get a cell index at the point of mouse.
            return CanvasPointToGridCellIndex(end.X, end.Y, context.canvas, context.interval, context.viewFocus);
        }

        /// <summary>
        /// An internal member of GridCellAreaEnd.
        /// </summary>
        private Point mCellAreaEnd;

        #endregion

        #region Marker

        /// <summary>
        /// A parameter:
        /// If this is true, mouse tracking rectangle is rendered automatically.
        /// </summary>
        private bool mAlwaysRenderMouseRect = true;

        /// <summary>
        /// A parameter:
        /// If this is true, mouse tracking rectangle is rendered automatically.
        /// </summary>
        public bool AlwaysRenderMouseRect
        {
            get { return mAlwaysRenderMouseRect; }
            set { mAlwaysRenderMouseRect = value; }
        }

        /// <summary>
        /// An internal member of NeedRenderMouseRect.
        /// </summary>
        private bool mNeedRenderMouseRect;

        /// <summary>
        /// A collection of statements:
        /// If this is true, mouse tracking rectangle is rendered automatically.
        /// </summary>
        public bool NeedRenderMouseRect
        {
            get { return mNeedRenderMouseRect; }
            private set { mNeedRenderMouseRect = value; }
        }

        /// <summary>
        /// An internal member of NeedRenderChainlink.
        /// </summary>
        private bool mNeedRenderChainlink;

        /// <summary>
        /// A collection of statements:
        /// If this is true, chainlink is rendered automatically.
        /// </summary>
        public bool NeedRenderChainlink
        {
            get { return mNeedRenderChainlink; }
            private set { mNeedRenderChainlink = value; }
        }

        #endregion

        #region Background color

        /// <summary>
        /// A result:
        /// The size of canvas.
        /// </summary>
        public Size CanvasSize
        {
            get { return new Size(this.Width - PanelPadding.Width, this.Height - PanelPadding.Height); }
        }

        /// <summary>
        /// A setting:
        /// Color of canvas background.
        /// </summary>
        public Color CanvasBackgroundColor
        {
            get { return mCanvasBackgroundColor; }
            set { mCanvasBackgroundColor = value; }
        }
        private Color mCanvasBackgroundColor = Color.Black;

        /// <summary>
        /// A setting:
        /// Color of grid points on odd row.
        /// </summary>
        public Color CanvasOddGridColor
        {
            get { return mCanvasOddGridColor; }
            set { mCanvasOddGridColor = value; }
        }
        private Color mCanvasOddGridColor = Color.Cyan;

        /// <summary>
        /// A setting:
        /// Color of grid points on even row.
        /// </summary>
        public Color CanvasEvenGridColor
        {
            get { return mCanvasEvenGridColor; }
            set { mCanvasEvenGridColor = value; }
        }
        private Color mCanvasEvenGridColor = Color.Bisque;

        /// <summary>
        /// A setting:
        /// Color of default node.
        /// </summary>
        public Color DefaultYarnColor
        {
            get { return mDefaultYarnColor; }
            set { mDefaultYarnColor = value; }
        }
        private Color mDefaultYarnColor = Color.White;

        #endregion

        #region View

        /// <summary>
        /// A result:
        /// size of padding area on project canvas display.
        /// </summary>
        private Size PanelPadding = new Size(3, 3);

        /// <summary>
        /// A parameter:
        /// position of current viewpoint [%], ({0, 0} means the left bottom angle).
        /// </summary>
        private PointF mViewFocus;

        /// <summary>
        /// A result:
        /// grid index of current visible left bottom angle.
        /// </summary>
        [Browsable(false)]
        public PointF ViewFocusGridMin
        {
            get { return GetViewFocusMin(); }
        }

        private PointF GetViewFocusMin()
        {
            return new PointF(mViewFocus.X / GridInterval, mViewFocus.Y / GridInterval);
        }

        /// <summary>
        /// A result:
        /// grid index of current visible right top angle.
        /// </summary>
        [Browsable(false)]
        public PointF ViewFocusGridMax
        {
            get { return GetViewFocusMax(); }
        }

        private PointF GetViewFocusMax()
        {
            return new PointF((mViewFocus.X + this.Width) / GridInterval, (mViewFocus.Y + this.Height) / GridInterval);
        }

        /// <summary>
        /// A result:
        /// size of project canvas, which means the number of grid of course and wales.
        /// </summary>
        [Browsable(false)]
        public SizeF ViewRangeGridMax
        {
            get { return GetMaximumViewRange(); }
        }

        /// <summary>
        /// Gets a <see cref="ViewRangeGridMax"/>.
        /// </summary>
        /// <returns></returns>
        public System.Drawing.SizeF GetMaximumViewRange()
        {
            // Without a project the range is a fixed 10 by 10 grid. The wale range is always
            // MaxWaleNumber, whatever the design width.
            if (null == mProject) return new SizeF(10.0f, 10.0f);
            return new SizeF(MaxWaleNumber, mProject.Environment.Course);
        }

        #endregion

        #region Loop setting

        /// <summary>
        /// A parameter:
        /// If this is true, technical snail diff is rendered on canvas.
        /// </summary>
        private bool mUseSnailDiff = true;

        /// <summary>
        /// A parameter:
        /// If this is true, technical snail diff is rendered on canvas.
        /// </summary>
        public bool UseSnailDiff
        {
            get { return mUseSnailDiff; }
            set { mUseSnailDiff = value; }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Sets a <see cref="TCProject"/> instance.
        /// </summary>
        /// <param name="project"></param>
        public void SetProject(TCProject project)
        {
            mProject = project;
        }

        /// <summary>
        /// Clears a <see cref="mVisibleList"/> member.
        /// </summary>
        public void ClearVisibleList()
        {
            mVisibleList.Clear();
        }

        /// <summary>
        /// Clears a <see cref="mRepeatList"/> member.
        /// </summary>
        public void ClearRepeatList()
        {
            mRepeatList.Clear();
        }

        /// <summary>
        /// Adds a <see cref="TCBarEntry"/> into <see cref="mVisibleList"/> member.
        /// </summary>
        /// <param name="entry"></param>
        public void AddVisibleList(TCBarEntry entry)
        {
            if (!mVisibleList.Contains(entry))
            {
                mVisibleList.Add(entry);
            }
        }

        /// <summary>
        /// Adds a <see cref="TCBarEntry"/> into <see cref="mRepeatList"/> member.
        /// </summary>
        /// <param name="entry"></param>
        public void AddRepeatList(TCBarEntry entry)
        {
            if (!mRepeatList.Contains(entry))
            {
                mRepeatList.Add(entry);
            }
        }

        /// <summary>
        /// Removes a <see cref="TCBarEntry"/> from <see cref="mVisibleList"/> member.
        /// </summary>
        /// <param name="entry"></param>
        public void RemoveVisibleList(TCBarEntry entry)
        {
            if (mVisibleList.Contains(entry))
            {
                mVisibleList.Remove(entry);
            }
        }

        /// <summary>
        /// Removes a <see cref="TCBarEntry"/> from <see cref="mRepeatList"/> member.
        /// </summary>
        /// <param name="entry"></param>
        public void RemoveRepeatList(TCBarEntry entry)
        {
            if (mRepeatList.Contains(entry))
            {
                mRepeatList.Remove(entry);
            }
        }

        /// <summary>
        /// Checks if entry existing in visible list.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public bool IsVisibleContains(TCBarEntry entry)
        {
            return mVisibleList.Contains(entry);
        }
        /// <summary>
        /// Checks if entry existing in repeat list.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public bool IsRepeatContains(TCBarEntry entry)
        {
            return mRepeatList.Contains(entry);
        }

        /// <summary>
        /// Gets a <see cref="GridCellMousePoint"/> and <see cref="GridEdgeMousePoint"/>.
        /// </summary>
        /// <param name="offset">Adjust a mouse point. (default : no adjustment)</param>
        /// <returns>grid index [node]</returns>
        public Point GetMouseFocus(PointF offset = new PointF())
        {
            var context = CreateRenderingContext();

            // キャンバス上の座標に対応するグリッド座標 (右を「+」、下を「+」とする) を取得
            return CanvasPointToGridCellIndex(CanvasMousePoint.X + offset.X, CanvasMousePoint.Y + offset.Y,
                context.canvas, context.interval, context.viewFocus);
        }

        /// <summary>
        /// Sets a setting focus point of left bottom angle, but clip out range value.
        /// </summary>
        /// <param name="viewFocus">new value [node]</param>
        public void SetViewFocusByMin(PointF viewFocus)
        {
            var range = GetMaximumViewRange();

            // check the range of assigned value, and clip.
            if (range.Width - this.Width / GridInterval < 0)
            {
                viewFocus.X = 0;
            }
            else
            {
                // this.Width / GridInterval is integer division, so the limit is in whole cells. A
                // GridInterval of 0 throws here. With the defaults, that needs a zoom below 0.05.
                viewFocus.X = Clip(viewFocus.X, 0, range.Width - this.Width / GridInterval);
            }

            if (range.Height - this.Height / GridInterval < 0)
            {
                viewFocus.Y = 0;
            }
            else
            {
                viewFocus.Y = Clip(viewFocus.Y, 0, range.Height - this.Height / GridInterval);
            }

            // convert grid value to pixel value, and store.
            mViewFocus.X = viewFocus.X * GridInterval;
            mViewFocus.Y = viewFocus.Y * GridInterval;

            // ViewChanged イベント発生
            if (null != ViewChanged) ViewChanged();
        }

        /// <summary>
        /// Scrolls a <see cref="ViewFocusGridMin"/> and <see cref="ViewFocusGridMax"/>.
        /// </summary>
        /// <param name="amount">小数点以下の情報まで含んでいます [pixel]</param>
        public void ScrollViewFocus(PointF amount)
        {
            // The focus is converted to grid units before being clipped and then back to pixels. A
            // scroll past either end therefore stops at the boundary.
            var newViewFocus = new PointF((mViewFocus.X + amount.X) / GridInterval, (mViewFocus.Y + amount.Y) / GridInterval);
            SetViewFocusByMin(newViewFocus);
        }

        /// <summary>
        /// Changes a <see cref="NeedRenderChainlink"/> value to true.
        /// </summary>
        public void RefreshChainlink()
        {
            mNeedRenderChainlink = true;
        }

        /// <summary>
        /// Changes a <see cref="NeedRenderMouseRect"/> value to true.
        /// </summary>
        public void RefreshMouseRect()
        {
            mNeedRenderMouseRect = true;
        }

        /// <summary>
        /// Renders entire a class graphic objects.
        /// </summary>
        public void Redraw(System.Drawing.Graphics g)
        {
            // setting rendering environment
            var context = CreateRenderingContext();

            // graphic quality for colseup image
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
            g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;

            // paint a background color
            g.Clear(CanvasBackgroundColor);

            // colse rendering
            if (mNeedRenderChainlink)
            {
                // separate and reuse bitmap memory.
                var bufferBitmapGraphics = Graphics.FromImage(mChainlinkImageBuffer);
                bufferBitmapGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                bufferBitmapGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
                bufferBitmapGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                bufferBitmapGraphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                bufferBitmapGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;

                // reset buffer bitmap
                bufferBitmapGraphics.Clear(CanvasBackgroundColor);

                // render content vector on buffer bitmap
                RenderChainlinkImageBuffer(bufferBitmapGraphics, context);

                // finally, render buffer bitmap on canvas.
                g.DrawImage(mChainlinkImageBuffer, this.DisplayRectangle);

                // free buffer memory
                bufferBitmapGraphics.Dispose();
            }
            else
            {
                // render cached bitmap.
                g.DrawImage(mChainlinkImageBuffer, this.DisplayRectangle);
            }
            // The flags are reset after each Redraw, so callers must request a refresh again
            // before every redraw that should rebuild.
            mNeedRenderChainlink = false;

            // mouse tracking rectangle rendering
            if (mNeedRenderMouseRect || mAlwaysRenderMouseRect)
            {
                RenderMouseRectangle(g, context);
            }
            mNeedRenderMouseRect = false;
        }

        public void InitAllViewPanel()
        {
        }

        public void RedrawAllFace(System.Drawing.Graphics g, TCBarFace CurrentFace)
        {
            var context = CreateRenderingContext();
            // The course range is forced to 150 regardless of view or project size.
            context.maxCourse.Y = 150;
            int currentFaceBarCount = 0;
            int otherFaceBarCount = 0;
            // Pile bars are always drawn last, on top of both faces. The current face is drawn
            // first.
            int pileBarCount = mProject.GuideBars.PileBarCount;
            mCurrentFace = CurrentFace;
            TCBarFace otherFace;
            TCBarEntry entry;
            entry.Face = mCurrentFace;
            TCTricotBar tricotBar = null;
            if (mCurrentFace == TCBarFace.Front)
            {
                currentFaceBarCount = mProject.GuideBars.FrontBarCount;
                otherFaceBarCount = mProject.GuideBars.BackBarCount;
                otherFace = TCBarFace.Back;
            }
            else
            {
                currentFaceBarCount = mProject.GuideBars.BackBarCount;
                otherFaceBarCount = mProject.GuideBars.FrontBarCount;
                otherFace = TCBarFace.Front;
            }
            for (int i = 0; i < currentFaceBarCount; i++)
            {
                entry.Index = i;
                tricotBar = mProject.GuideBars.GetBarAs<TCTricotBar>(entry.Face, entry.Index);
                RenderGuideBarRepeat(true, g, context, tricotBar, entry);
            }
            entry.Face = otherFace;
            for (int i = 0; i < otherFaceBarCount; i++)
            {
                entry.Index = i;
                tricotBar = mProject.GuideBars.GetBarAs<TCTricotBar>(entry.Face, entry.Index);
                RenderGuideBarRepeat(true, g, context, tricotBar, entry);
            }
            entry.Face = TCBarFace.Pile;
            for (int i = 0; i < pileBarCount; i++)
            {
                entry.Index = i;
                tricotBar = mProject.GuideBars.GetBarAs<TCTricotBar>(entry.Face, entry.Index);
                RenderGuideBarRepeat(true, g, context, tricotBar, entry);
            }
        }

        #endregion

        #region Chainlink rendering

        /// <summary>
        /// Query a value of chainlink degree
        /// The chainlink degree is total stitch number of current mGuideBars.TricotAutoCalculate tricot.
        /// If mProject or mGuideBars.TricotAutoCalculate is null, query 10.0.
        /// </summary>
        /// <returns></returns>
        private int GetCompleteNeedle(TCBarFace barFace)
        {
            // Manual counts exist only for Front and Back. Any other face with auto-calculation
            // off falls through to 1.
            if (false == mProject.GuideBars.TricotAutoCalculate)
            {
                switch (barFace)
                {
                    case TCBarFace.Front:
                        return mProject.GuideBars.CompleteNeedle_Front;
                    case TCBarFace.Back:
                        return mProject.GuideBars.CompleteNeedle_Back;
                }
            }
            else
            {
                return mProject.GuideBars.CalculateCompleteNeedle(barFace);
            }
            return 1;
        }

        /// <summary>
        /// Query a information of thread in/out tricot.
        /// </summary>
        /// <param name="tricotbar">operated guidebar</param>
        /// <param name="entry">operated guidebar entry</param>
        /// <param name="RepeatCount">number of return arrays members</param>
        /// <param name="arrInOut">state decided in/out of thread</param>
        /// <param name="arrYarnColor">color of current yarn</param>
        private void GetThreadInfo(bool IsViewMode, TCTricotBar tricotbar, TCBarEntry entry, out int RepeatCount, out bool[] arrInOut, out Color[] arrYarnColor)
        {
            RepeatCount = 0;
            arrInOut = null;
            arrYarnColor = null;

            if (!IsViewMode)
            {
                // Editor Mode
                if (entry.Face == TCBarFace.Front || entry.Face == TCBarFace.Back)
                {
                    RepeatCount = GetCompleteNeedle(entry.Face);
                }
                else
                {
                    // Pile bars take their repeat from the front count on even indices and the
                    // back count on odd indices. This is the same parity that CreateChainlinkInfo
                    // uses to pick the inverted chainlink for the non-current face.
                    if (entry.Index % 2 == 0)
                    {
                        RepeatCount = GetCompleteNeedle(TCBarFace.Front);
                    }
                    else
                    {
                        RepeatCount = GetCompleteNeedle(TCBarFace.Back);
                    }
                }

                int ThreadInfoCount = 0;
                arrInOut = new bool[RepeatCount];
                arrYarnColor = new Color[RepeatCount];

                // store current thread information
                for (int zigzag = 0; zigzag < tricotbar.ThreadInfoCounts; zigzag++)
                {
                    TCTricotThread tricotthread = tricotbar.GetThreadInfo(zigzag);
                    for (int count = 0; count < tricotthread.Count; count++)
                    {
                        // Thread entries beyond RepeatCount are dropped, so a thread list longer
                        // than the repeat is truncated.
                        if (ThreadInfoCount >= arrInOut.Length) { break; }
                        TCYarnColor color = mProject.Yarns.GetYarn(tricotthread.YarnIndex, false).YarnColor;
                        arrInOut[ThreadInfoCount] = tricotthread.IsThreadIn;
                        arrYarnColor[ThreadInfoCount] = color.RGB;
                        ThreadInfoCount++;
                    }
                }

                // copy
                for (int round = 1; round < RepeatCount / ThreadInfoCount + 1; round++)
                {
                    for (int count = 0; count < ThreadInfoCount; count++)
                    {
                        if (ThreadInfoCount * round + count >= arrInOut.Length) { break; }
                        arrInOut[ThreadInfoCount * round + count] = arrInOut[count];
                        arrYarnColor[ThreadInfoCount * round + count] = arrYarnColor[count];
                    }
                }
            }
            else
            {
                // View Mode
                if (mProject.Environment.ProjectType == TCProjectType.FrontTricotOnly)
                {
                    RepeatCount = GetCompleteNeedle(TCBarFace.Front);
                }
                else
                {
                    // BothFaceTricot S.4.8 if mCurrentFace is back
                    RepeatCount = lcm(GetCompleteNeedle(TCBarFace.Front), GetCompleteNeedle(TCBarFace.Back));
                }

                int ThreadInfoCount = 0;
                int start = 0;
                int step = 1;

                arrInOut = new bool[RepeatCount];
                arrYarnColor = new Color[RepeatCount];

                // A bar on the face that isn't being shown is seen from the other side, so its
                // thread entries are read from last to first.
                if (mCurrentFace != entry.Face)
                {
                    // set decending order
                    start = tricotbar.ThreadInfoCounts - 1;
                    step *= (-1);
                }

                // store current thread information
                for (int zigzag = 0; zigzag < tricotbar.ThreadInfoCounts; zigzag++)
                {
                    TCTricotThread tricotthread = tricotbar.GetThreadInfo(start);
                    for (int count = 0; count < tricotthread.Count; count++)
                    {
                        if (ThreadInfoCount >= arrInOut.Length) { break; }
                        TCYarnColor color = mProject.Yarns.GetYarn(tricotthread.YarnIndex, false).YarnColor;
                        arrInOut[ThreadInfoCount] = tricotthread.IsThreadIn;
                        arrYarnColor[ThreadInfoCount] = color.RGB;
                        ThreadInfoCount++;
                    }
                    start += step;

                    // ISSUE#Cr.10-改-1，ISSUE#Cr.11対策
                    // See How to use ticot.docs 2014-11-11
                    ++ThreadInfoCount;
                }

                // copy
                for (int round = 1; round < RepeatCount / ThreadInfoCount + 1; round++)
                {
                    for (int count = 0; count < ThreadInfoCount; count++)
                    {
                        if (ThreadInfoCount * round + count >= arrInOut.Length) { break; }
                        arrInOut[ThreadInfoCount * round + count] = arrInOut[count];
                        arrYarnColor[ThreadInfoCount * round + count] = arrYarnColor[count];
                    }
                }
            }
        }

        private void RenderGuideBarRepeat(bool Viewmode, System.Drawing.Graphics g, RenderingContext c, TCTricotBar tricotbar, TCBarEntry entry)
        {
            int RepeatCount = 0;
            bool[] arrInOut = null;
            Color[] arrYarnColor = null;
            GetThreadInfo(Viewmode, tricotbar, entry, out RepeatCount, out arrInOut, out arrYarnColor);

            // create a chainlink information
            List<GeneralRenderInfo> info = new List<GeneralRenderInfo>();
            CreateChainlinkInfo(Viewmode, entry, c, tricotbar.ChainlinkIndex, ref info);

            // Maximum of wale overlap
            int overlapWales = 0;
            var chainlink = mProject.Chainlinks.GetChainlink(tricotbar.ChainlinkIndex);
            for (Int32 i = 0; i < chainlink.CourseCount; i++)
            {
                TCCourseLapping course = chainlink.GetLapping(i);
                overlapWales = Math.Max(overlapWales, Math.Max(course.X1, course.X2));
            }

            // optimization
            IntPtr graphics = g.GetHdc();

            for (int wale = c.minCourse.X - overlapWales; wale < c.maxCourse.X; wale++)
            {
                // ignore if there is non thread in the cell
                if (wale < tricotbar.StartPoint || arrInOut[(wale - tricotbar.StartPoint) % RepeatCount] == false) { continue; }

                // create a pen
                IntPtr pen = WinGDI.CreatePen(WinGDI.PenStyle.PS_GEOMETRIC, 1, (UInt32)ColorTranslator.ToWin32(arrYarnColor[(wale - tricotbar.StartPoint) % RepeatCount]));

                // select a pen
                var backupPen = WinGDI.SelectObject(graphics, pen);

                // calculates snail difference on current position
                var localDiff = CalcSnailDelta(tricotbar.ChainlinkIndex);
                if (!UseSnailDiff) localDiff = new Point(0, 0);

                // ウェール位置オフセットとスケール調整
                var localWaleDiff = new Point((int)(wale * c.interval + localDiff.X * c.zoom), (int)(localDiff.Y * c.zoom));

                int oldPositionX = 0;
                int oldPositionY = 0;

                for (int drawing = 0; drawing < info.Count; drawing++)
                {
                    switch (info[drawing].type)
                    {
                        case 0: // StartFrom
                            WinGDI.MoveToEx(graphics, info[drawing].x - localWaleDiff.X, info[drawing].y - localWaleDiff.Y, IntPtr.Zero);
                            oldPositionX = info[drawing].x - localWaleDiff.X;
                            oldPositionY = info[drawing].y - localWaleDiff.Y;
                            break;
                        case 1: // LineRenderInfo
                            WinGDI.LineTo(graphics, info[drawing].x - localWaleDiff.X, info[drawing].y - localWaleDiff.Y);
                            oldPositionX = info[drawing].x - localWaleDiff.X;
                            oldPositionY = info[drawing].y - localWaleDiff.Y;
                            break;
                        // ArcTo needs the current pen position as its start point. That is why
                        // oldPositionX and oldPositionY are tracked after every segment.
                        // SetArcDirection is set on each arc because the direction is
                        // device-context state and carries over between arcs.
                        case 2: // ArcRenderInfo
                            if (info[drawing].clockwise)
                            {
                                WinGDI.SetArcDirection(graphics, (int)WinGDI.ArcDirection.AD_CLOCKWISE);
                                WinGDI.ArcTo(graphics,
                                    info[drawing].left - localWaleDiff.X, info[drawing].top - localWaleDiff.Y,
                                    info[drawing].right - localWaleDiff.X, info[drawing].bottom - localWaleDiff.Y,
                                    oldPositionX, oldPositionY,
                                    info[drawing].x - localWaleDiff.X, info[drawing].y - localWaleDiff.Y);
                                oldPositionX = info[drawing].x - localWaleDiff.X;
                                oldPositionY = info[drawing].y - localWaleDiff.Y;
                            }
                            else
                            {
                                WinGDI.SetArcDirection(graphics, (int)WinGDI.ArcDirection.AD_COUNTERCLOCKWISE);
                                WinGDI.ArcTo(graphics,
                                    info[drawing].left - localWaleDiff.X, info[drawing].top - localWaleDiff.Y,
                                    info[drawing].right - localWaleDiff.X, info[drawing].bottom - localWaleDiff.Y,
                                    oldPositionX, oldPositionY,
                                    info[drawing].x - localWaleDiff.X, info[drawing].y - localWaleDiff.Y);
                                oldPositionX = info[drawing].x - localWaleDiff.X;
                                oldPositionY = info[drawing].y - localWaleDiff.Y;
                            }
                            break;
                    }
                }

                // revert a pen
                WinGDI.DeleteObject(WinGDI.SelectObject(graphics, backupPen));
            }
            // optimization
            g.ReleaseHdc(graphics);
        }

        /// <summary>
        /// ISSUE +254 グラフイックスの最適化
        /// </summary>
        /// <param name="ViewMode">表示用か、編集用か表示モード</param>
        /// <param name="entry"></param>
        /// <param name="c"></param>
        /// <param name="chainlinkIndex"></param>
        /// <param name="info"></param>
        private void CreateChainlinkInfo(bool ViewMode, TCBarEntry entry, RenderingContext c, int chainlinkIndex, ref List<GeneralRenderInfo> info)
        {
            TCChainlink chainlink = null;
            // In view mode, a bar on a face other than the one shown uses a mirrored chainlink.
            // Pile bars alternate by index parity: even indices match Front, odd indices match
            // Back.
            if ((ViewMode) && (mCurrentFace != entry.Face)) 
            {
                /*
                 表の面が表示されているときに、それ以外の面の上羅紗を表示するとき、
                 参照するチェインリングの密度を変化させるため、複製を行って処理する。
                 */
                if (entry.Face == TCBarFace.Pile)
                {
                    if (mCurrentFace == TCBarFace.Front)
                    {
                        if (entry.Index % 2 == 0) 
                        {
                            chainlink = mProject.Chainlinks.GetChainlink(chainlinkIndex);
                        }
                        else
                        {
                            chainlink = mProject.Chainlinks.GetInvertChainlink(chainlinkIndex);
                        }
                    }
                    else if (mCurrentFace == TCBarFace.Back)
                    {
                        if (entry.Index % 2 == 1)
                        {
                            chainlink = mProject.Chainlinks.GetChainlink(chainlinkIndex);
                        }
                        else
                        {
                            chainlink = mProject.Chainlinks.GetInvertChainlink(chainlinkIndex);
                        }
                    }
                }
                else
                {
                    chainlink = mProject.Chainlinks.GetInvertChainlink(chainlinkIndex);
                }
            }
            else
            {
                chainlink = mProject.Chainlinks.GetChainlink(chainlinkIndex);
            }

            float nodeRadius = c.chainlinkRadius;
            int prevOut = 0;
            // Starts one course below the visible minimum, and reads the lapping before that one
            // too. This way the path entering the first visible course is already complete.
            int topCourse = c.minCourse.Y - 1;

            /*
             初期位置
             */
            var prevLapping = chainlink.GetLapping(topCourse - 1);
            var thisLapping = chainlink.GetLapping(topCourse);

            var start = X2EndToCanvasPoint(prevLapping, c.canvas, c.interval, c.viewFocus, nodeRadius, thisLapping.X1);
            // The start point is the previous course's exit point, as for the connector in RenderChainlink.
            info.Add(GeneralRenderInfo.StartFrom(start.X, start.Y));

            for (int course = topCourse; course < c.maxCourse.Y; course++)
            {
                var nextLapping = chainlink.GetLapping(course + 1);

                var x1Start = X1StartToCanvasPoint(thisLapping, c.canvas, c.interval, c.viewFocus, nodeRadius, prevOut);
                info.Add(GeneralRenderInfo.LineRenderInfo(x1Start.X, x1Start.Y));

                if (thisLapping.IsLinear())
                {
                    // 直線
                    var x2Center = X2CenterToCanvasPoint(thisLapping, c.canvas, c.interval, c.viewFocus);
                    info.Add(GeneralRenderInfo.LineRenderInfo((int)(x2Center.X + c.interval * 0.5f), (int)(x2Center.Y - c.chainlinkRadius)));
                }
                else
                {
                    // 円弧
                    var x1Center = X1CenterToCanvasPoint(thisLapping, c.canvas, c.interval, c.viewFocus);
                    // The sign of the X1 sweep gives the arc direction. A negative sweep means
                    // clockwise, which is the opposite sign convention from the X2 check below.
                    var sweepAngle1 = CalcX1SweepAngle(thisLapping, prevOut);

                    bool clockwise1 = sweepAngle1 < 0;

                    info.Add(GeneralRenderInfo.ArcRenderInfo(x1Center.X, (int)(x1Center.Y - c.chainlinkRadius),
                        (int)(x1Center.X - c.chainlinkRadius), (int)(x1Center.Y - c.chainlinkRadius),
                        (int)(x1Center.X + c.chainlinkRadius), (int)(x1Center.Y + c.chainlinkRadius),
                        clockwise1));

                    var x2Center = X2CenterToCanvasPoint(thisLapping, c.canvas, c.interval, c.viewFocus);
                    info.Add(GeneralRenderInfo.LineRenderInfo(x2Center.X, x2Center.Y - (int)nodeRadius));

                    var sweepAngle2 = CalcX2SweepAngle(thisLapping, nextLapping.X1);
                    var x2End = X2EndToCanvasPoint(thisLapping, c.canvas, c.interval, c.viewFocus, nodeRadius, nextLapping.X1);

                    bool clockwise2 = sweepAngle2 > 0;

                    info.Add(GeneralRenderInfo.ArcRenderInfo(x2End.X, x2End.Y,
                        (int)(x2Center.X - c.chainlinkRadius), (int)(x2Center.Y - c.chainlinkRadius),
                        (int)(x2Center.X + c.chainlinkRadius), (int)(x2Center.Y + c.chainlinkRadius),
                        clockwise2));
                }

                if (thisLapping.IsLinear())
                {
                    // 直線
                    prevOut = thisLapping.X2;
                }
                else
                {
                    // prevOut records the needle the yarn leaves from. It shifts one step toward
                    // the next course's entry needle when that entry lies beyond X2, which changes
                    // the next course's X1 sweep angle.
                    if (thisLapping.IsClockWise())
                    {
                        prevOut = thisLapping.X2;
                        if (nextLapping.X1 - 1 >= thisLapping.X2)
                        {
                            prevOut++;
                        }
                    }
                    else
                    {
                        prevOut = thisLapping.X2;
                        if (nextLapping.X1 + 1 <= thisLapping.X2)
                        {
                            prevOut--;
                        }
                    }
                }
                prevLapping = thisLapping;
                thisLapping = nextLapping;
            }
        }

        /// <summary>
        /// A flat drawing command. type 0 is a move, 1 is a line, 2 is an arc. left, top, right,
        /// bottom and clockwise are used only by type 2.
        /// </summary>
        private struct GeneralRenderInfo
        {
            public int type;
            public int x;
            public int y;
            public int left;
            public int top;
            public int right;
            public int bottom;
            public bool clockwise;

            public static GeneralRenderInfo StartFrom(int x, int y)
            {
                var info = new GeneralRenderInfo();
                info.type = 0; info.x = x; info.y = y;
                return info;
            }

            public static GeneralRenderInfo LineRenderInfo(int x, int y)
            {
                var info = new GeneralRenderInfo();
                info.type = 1; info.x = x; info.y = y;
                return info;
            }

            public static GeneralRenderInfo ArcRenderInfo(int x, int y, int left, int top, int right, int bottom, bool clockwise)
            {
                var info = new GeneralRenderInfo();
                info.type = 2; info.x = x; info.y = y; info.left = left; info.top = top; info.right = right; info.bottom = bottom; info.clockwise = clockwise;
                return info;
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// The internal structure:
        /// Environment variables of rendering.
        /// </summary>
        private struct RenderingContext
        {
            /// <summary>
            /// Size of project canvas.
            /// </summary>
            public Size canvas;

            /// <summary>
            /// Pixels of grid on screen.
            /// </summary>
            public float interval;

            /// <summary>
            /// Left bottom point of local grid area on projects.
            /// Ex.
            /// Assume that mViewFocus is {0, 0}.
            /// * mViewFocus.Y is position of the bottom of grid [pixel] (distance from bottom edge of project canvas to bottom grid).
            ///    and sure that mViewFocus.Y is less than canvasHeight(except paddings.)
            /// * mViewFocus.X is position of the left of grid [pixel] (distance from left edge of project canvas to left grid).
            /// </summary>
            public PointF viewFocus;

            /// <summary>
            /// Left bottom point of grid area to render.
            /// Ex.
            /// grid positions, see readme.md : e8252a1a3b63a8ff5eca4882ffbbfc7b6337ea41
            ///
            /// result == {2, 1}
            /// </summary>
            public Point minCourse;

            /// <summary>
            /// Right top point of grid area to render.
            /// Ex.
            /// grid positions, see readme.md : e8252a1a3b63a8ff5eca4882ffbbfc7b6337ea41
            ///
            /// result = {5, 2}
            /// </summary>
            public Point maxCourse;

            /// <summary>
            /// Pixel size of (a) round dot(s).
            /// </summary>
            public float gridPointRadius;

            /// <summary>
            /// Pixel size of (a) circle node(s).
            /// </summary>
            public float chainlinkRadius;

            /// <summary>
            /// Zoom level variable. The node shape might be scaled if this value is changed.
            /// </summary>
            public float zoom;
        }

        /// <summary>
        /// Creates a render context.
        /// </summary>
        /// <returns></returns>
        private RenderingContext CreateRenderingContext()
        {
            RenderingContext context;

            context.canvas = new Size(this.Width - PanelPadding.Width, this.Height - PanelPadding.Height);
            context.interval = GridInterval;
            context.viewFocus = mViewFocus;

            var courseRange = GetMaximumViewRange();
            var viewFocusMin = GetViewFocusMin();
            var viewFocusMax = GetViewFocusMax();

            context.minCourse = new Point(0, 0);
            context.maxCourse = new Point((int)courseRange.Width, (int)courseRange.Height);
            // Clamps the full project range to the visible grid window. Courses get one extra row
            // above and below so partially visible rows are still drawn.
            context.minCourse.X = (int)Clip(context.minCourse.X, viewFocusMin.X, viewFocusMax.X);
            context.minCourse.Y = (int)Clip(context.minCourse.Y, viewFocusMin.Y - 1, viewFocusMax.Y + 1);
            context.maxCourse.X = (int)Clip(context.maxCourse.X, viewFocusMin.X, viewFocusMax.X);
            context.maxCourse.Y = (int)Clip(context.maxCourse.Y, viewFocusMin.Y - 1, viewFocusMax.Y + 1);

            context.gridPointRadius = 2.0f * Zoom;
            // Node radius is a quarter of the grid interval. Example: zoom 1 gives interval 20 and
            // radius 5.
            context.chainlinkRadius = context.interval * NodeRadiusFactor;
            context.zoom = this.Zoom;

            return context;
        }

        /// <summary>
        ///  Renders a rectangle of mouse tracking.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="c"></param>
        private void RenderMouseRectangle(System.Drawing.Graphics g, RenderingContext c)
        {
            var pen = new Pen(Color.Green);
            switch (MouseState)
            {
                case MouseRectState.Cell:
                    var gridMouseCell = GridCellMousePoint;
                    var canvasMouseCell = GridCenterToCanvasPoint(gridMouseCell, c.canvas, c.interval, c.viewFocus);
                    g.DrawRectangle(pen, canvasMouseCell.X - c.interval * 0.5f, canvasMouseCell.Y - c.interval * 0.5f, c.interval, c.interval);
                    break;
                case MouseRectState.Edge:
                    var gridMouseEdge = GridEdgeMousePoint;
                    var canvasMouseEdge = GridCenterToCanvasPoint(gridMouseEdge, c.canvas, c.interval, c.viewFocus);
                    // The edge rectangle starts at the cell centre. This offsets it half a cell
                    // from the cell rectangle.
                    g.DrawRectangle(pen, canvasMouseEdge.X, canvasMouseEdge.Y - c.interval * 0.5f, c.interval, c.interval);
                    break;
                case MouseRectState.CellArea:
                case MouseRectState.CellAreaSelected:
                    var gridCell1 = GridCellAreaBegin;
                    var gridCell2 = GridCellAreaEnd;
                    var scrCell1 = GridCenterToCanvasPoint(gridCell1, c.canvas, c.interval, c.viewFocus);
                    var scrCell2 = GridCenterToCanvasPoint(gridCell2, c.canvas, c.interval, c.viewFocus);

                    int scrRectX = Math.Min(scrCell1.X, scrCell2.X);
                    int scrRectY = Math.Min(scrCell1.Y, scrCell2.Y);
                    int scrRectWidth = Math.Abs(scrCell2.X - scrCell1.X);
                    int scrRectHeight = Math.Abs(scrCell2.Y - scrCell1.Y);

                    // The rectangle is expanded by half a cell on each side so it encloses both
                    // end cells, not just their centres.
                    g.DrawRectangle(pen, scrRectX - c.interval * 0.5f, scrRectY - c.interval * 0.5f, scrRectWidth + c.interval, scrRectHeight + c.interval);
                    break;
            }
            pen.Dispose();
        }

        /// <summary>
        /// Rendering local content method routine.
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="context"></param>
        private void RenderChainlinkImageBuffer(System.Drawing.Graphics graphics, RenderingContext context)
        {
            RenderGridPoints(graphics, context);

            if (null == mProject) return;
            foreach (var entry in mVisibleList)
            {
                var tricotbar = mProject.GuideBars.GetBarAs<TCTricotBar>(entry.Face, entry.Index);
                // Bars that GetBarAs does not return as a TCTricotBar are skipped.
                if (null != tricotbar)
                {
                    if (mRepeatList.Contains(entry))
                    {
                        // Repeat
                        RenderGuideBarRepeat(false, graphics, context, tricotbar, entry);
                    }
                    else
                    {
                        // First
                        RenderChainlink(graphics, context, tricotbar.ChainlinkIndex, tricotbar.StartPoint,
                            mProject.Yarns.GetYarn(tricotbar.GetThreadInfo(0).YarnIndex, false).YarnColor.RGB /*yarn colorを参照*/);
                    }
                }
            }
        }

        /// <summary>
        /// Renders grid points.
        /// </summary>
        private void RenderGridPoints(System.Drawing.Graphics g, RenderingContext c)
        {
            var pen1 = new Pen(CanvasOddGridColor);
            var pen2 = new Pen(CanvasEvenGridColor);

            // The wale bound is inclusive, so the column at maxCourse.X is drawn too. Courses stop
            // before maxCourse.Y.
            for (Int32 wale = c.minCourse.X; wale < c.maxCourse.X + 1; wale++)
            {
                for (Int32 course = c.minCourse.Y; course < c.maxCourse.Y; course++)
                {
                    var p = GridCenterToCanvasPoint(wale, course, c.canvas, c.interval, c.viewFocus);
                    // Alternate courses use the odd and even colours to mark rows.
                    if (course % 2 == 0)
                    {
                        g.DrawEllipse(pen1, p.X - c.gridPointRadius * 0.5f, p.Y - c.gridPointRadius * 0.5f, c.gridPointRadius, c.gridPointRadius);
                    }
                    else
                    {
                        g.DrawEllipse(pen2, p.X - c.gridPointRadius * 0.5f, p.Y - c.gridPointRadius * 0.5f, c.gridPointRadius, c.gridPointRadius);
                    }
                }
            }
            pen1.Dispose();
            pen2.Dispose();
        }

        /// <summary>
        /// Renders (an) chainlink(s).
        /// </summary>
        /// <param name="g"></param>
        /// <param name="c"></param>
        /// <param name="chainlinkIndex">Target chainlink index number.</param>
        /// <param name="startPoint">start point of stitch, position of wale, left of presentation.</param>
        /// <param name="color">yarn color</param>
        private void RenderChainlink(System.Drawing.Graphics g, RenderingContext c, Int32 chainlinkIndex, Int32 startPoint, Color color)
        {
            var chainlink = mProject.Chainlinks.GetChainlink(chainlinkIndex);
            float nodeRadius = c.chainlinkRadius;

            // calculates snail difference on current position
            var localDiff = CalcSnailDelta(chainlinkIndex);
            if (!UseSnailDiff) localDiff = new Point(0, 0);

            // ウェール位置オフセットとスケール調整
            var localWaleDiff = new Point((Int32)(startPoint * c.interval + localDiff.X * c.zoom), (Int32)(localDiff.Y * c.zoom));

            int prevOut = 0;
            int topCourse = c.minCourse.Y - 1;
            Pen pen = new Pen(color);

            // The loop keeps a window of three courses. The previous course gives the connecting
            // line's start, and the next course gives the X2 sweep and the prevOut shift.
            TCCourseLapping courseLapPrev = chainlink.GetLapping(topCourse - 1);    // 前のコースの編みズレ情報
            TCCourseLapping courseLap = chainlink.GetLapping(topCourse);            // 計算のコース編みズレ情報
            TCCourseLapping courseLapNext;                                       // 次のコースの編みズレ情報(なければ、コースを増やす)
            Point connectorStart;
            Point connectorEnd;
            for (int course = topCourse; course < c.maxCourse.Y; course++)
            {
                courseLapNext = chainlink.GetLapping(course + 1);

                if (courseLap.IsLinear())
                {
                    // 直線
                    var pX1 = X1CenterToCanvasPoint(courseLap, c.canvas, c.interval, c.viewFocus);
                    var pX2 = X2CenterToCanvasPoint(courseLap, c.canvas, c.interval, c.viewFocus);
                    g.DrawLine(pen, pX1.X - localWaleDiff.X + c.interval * 0.5f, pX1.Y - localWaleDiff.Y + c.chainlinkRadius, pX2.X - localWaleDiff.X + c.interval * 0.5f, pX2.Y - localWaleDiff.Y - c.chainlinkRadius);
                }
                else
                {
                    // 円弧
                    var pX1C = X1CenterToCanvasPoint(courseLap, c.canvas, c.interval, c.viewFocus);
                    float degreeX1 = CalcX1SweepAngle(courseLap, prevOut);
                    g.DrawArc(pen, pX1C.X - nodeRadius - localWaleDiff.X, pX1C.Y - nodeRadius - localWaleDiff.Y, 2.0f * nodeRadius, 2.0f * nodeRadius, -90, degreeX1);

                    var pX2C = X2CenterToCanvasPoint(courseLap, c.canvas, c.interval, c.viewFocus);
                    float degreeX2 = CalcX2SweepAngle(courseLap, courseLapNext.X1);
                    g.DrawArc(pen, pX2C.X - nodeRadius - localWaleDiff.X, pX2C.Y - nodeRadius - localWaleDiff.Y, 2.0f * nodeRadius, 2.0f * nodeRadius, -90, degreeX2);

                    Point pX1 = new Point(pX1C.X, pX1C.Y - (Int32)nodeRadius);
                    Point pX2 = new Point(pX2C.X, pX2C.Y - (Int32)nodeRadius);

                    g.DrawLine(pen, pX1.X - localWaleDiff.X, pX1.Y - localWaleDiff.Y, pX2.X - localWaleDiff.X, pX2.Y - localWaleDiff.Y);
                }
                connectorStart = X2EndToCanvasPoint(courseLapPrev, c.canvas, c.interval, c.viewFocus, nodeRadius, courseLap.X1);
                connectorEnd = X1StartToCanvasPoint(courseLap, c.canvas, c.interval, c.viewFocus, nodeRadius, prevOut);

                // A connector is drawn from the previous course's exit to this course's entry.
                // Without it, consecutive courses would appear disconnected.
                g.DrawLine(pen, connectorStart.X - localWaleDiff.X, connectorStart.Y - localWaleDiff.Y, connectorEnd.X - localWaleDiff.X, connectorEnd.Y - localWaleDiff.Y);

                if (courseLap.IsLinear())
                {
                    // 直線
                    prevOut = courseLap.X2;
                }
                else
                {
                    if (courseLap.IsClockWise())
                    {
                        prevOut = courseLap.X2;

                        if (courseLapNext.X1 - 1 >= courseLap.X2)
                        {
                            prevOut++;
                        }
                    }
                    else
                    {
                        prevOut = courseLap.X2;

                        if (courseLapNext.X1 + 1 <= courseLap.X2)
                        {
                            prevOut--;
                        }
                    }
                }

                courseLapPrev = courseLap;
                courseLap = courseLapNext;
            }

            pen.Dispose();
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Calculates the greatest common divisor
        /// </summary>
        private int gcd(int a, int b)
        {
            // Euclid's algorithm by alternating remainders. gcd(0, b) is b and gcd(a, 0) is a, so
            // gcd(0, 0) is 0, which lcm checks for.
            for (; ; )
            {
                if (a == 0) return b;
                b %= a;
                if (b == 0) return a;
                a %= b;
            }
        }
        /// <summary>
        /// Calculates the least common multiple
        /// </summary>
        private int lcm(int a, int b)
        {
            int g = gcd(a, b);
            // Dividing before multiplying keeps the intermediate value small, so the result
            // overflows only when the true lcm itself exceeds int. Example: lcm(4, 6) = 4 / 2 * 6
            // = 12. If both are zero, the result is 0 rather than a division by zero.
            return g != 0 ? (a / g * b) : 0;
        }

        /// <summary>
        /// Clip a value between min and max.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        private float Clip(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// Converts from grid index to point of canvas.
        /// </summary>
        private Point GridCenterToCanvasPoint(Point gridIndex, Size canvas, float interval, PointF viewFocus)
        {
            return GridCenterToCanvasPoint(gridIndex.X, gridIndex.Y, canvas, interval, viewFocus);
        }

        /// <summary>
        /// Converts from grid index [node] to points x-y [pixel].
        /// </summary>
        /// <param name="X">target wale index [node]</param>
        /// <param name="Y">target course index [node]</param>
        /// <param name="canvasSize">pixel size of canvas [pixel]</param>
        /// <param name="interval">pixel size of grid [pixel]</param>
        /// <param name="viewFocus">position of canvas workspace [pixel]</param>
        /// <returns>a pixel point of the target</returns>
        /// <remarks>workspace have a left-bottom point(viewFocus).</remarks>
        private Point GridCenterToCanvasPoint(int X, int Y, Size canvas, float interval, PointF viewFocus)
        {
            // Grid X grows to the left and grid Y grows upward, both measured from the
            // bottom-right corner of the canvas. Example: with canvas width 300, interval 20 and
            // focus 0, wale 0 centres at x = 300 - 10 = 290.
            var pixelX = (int)(canvas.Width - (X + 0.5f) * interval + viewFocus.X);
            var pixelY = (int)(canvas.Height - (Y + 0.5f) * interval + viewFocus.Y);
            return new Point(pixelX, pixelY);
        }

        /// <summary>
        /// Converts to grid index with point of canvas.
        /// </summary>
        private Point CanvasPointToGridCellIndex(Point point, Size canvas, float interval, PointF viewFocus)
        {
            return CanvasPointToGridCellIndex(point.X, point.Y, canvas, interval, viewFocus);
        }

        /// <summary>
        /// 画面上のポイント座標からグリッドの座標を求めます。
        /// </summary>
        /// <param name="X">scopePixelX</param>
        /// <param name="Y">scopePixelY</param>
        /// <param name="canvasSize">キャンバスサイズ</param>
        /// <param name="interval">グリッドサイズ</param>
        /// <param name="viewFocus">表示位置</param>
        /// <returns>求めたグリッド座標(小数点以下は切り捨て)</returns>
        /// <remarks></remarks>
        private Point CanvasPointToGridCellIndex(float X, float Y, Size canvas, float interval, PointF viewFocus)
        {
            // The inverse of GridCenterToCanvasPoint, truncated toward zero. Points right of or
            // below the canvas therefore give index 0 instead of a negative index.
            var gridX = (int)((canvas.Width - X + viewFocus.X) / interval);
            var gridY = (int)((canvas.Height - Y + viewFocus.Y) / interval);
            return new Point(gridX, gridY);
        }

        /// <summary>
        /// Converts to first node point (center point of circle) of course from grid index with point of canvas.
        /// </summary>
        private Point X1CenterToCanvasPoint(TCCourseLapping course, Size canvasSize, float interval, PointF viewFocus)
        {
            if (course.IsLinear())
            {
                return GridCenterToCanvasPoint(course.X1, course.Y, canvasSize, interval, viewFocus);
            }
            else
            {
                if (course.IsClockWise())
                {
                    // A clockwise loop places its first node one needle lower than X1.
                    // Counter-clockwise does the same for X2 in X2CenterToCanvasPoint.
                    return GridCenterToCanvasPoint(course.X1 - 1, course.Y, canvasSize, interval, viewFocus);
                }
                else
                {
                    return GridCenterToCanvasPoint(course.X1, course.Y, canvasSize, interval, viewFocus);
                }
            }
        }

        /// <summary>
        /// Converts to second node point (center point of circle) of course from grid index with point of canvas.
        /// </summary>
        private Point X2CenterToCanvasPoint(TCCourseLapping course, Size canvasSize, float interval, PointF viewFocus)
        {
            if (course.IsLinear())
            {
                return GridCenterToCanvasPoint(course.X2, course.Y, canvasSize, interval, viewFocus);
            }
            else
            {
                if (course.IsClockWise())
                {
                    return GridCenterToCanvasPoint(course.X2, course.Y, canvasSize, interval, viewFocus);
                }
                else
                {
                    return GridCenterToCanvasPoint(course.X2 - 1, course.Y, canvasSize, interval, viewFocus);
                }
            }
        }

        /// <summary>
        /// Calculates a end of stitch from course and canvas point.
        /// Remark.
        /// Stitch line is the line of node center to node edge, that is: [##-##] -> [##]/[##], not [##-##] -> [-##-].
        /// </summary>
        /// <param name="course"></param>
        /// <param name="canvasSize"></param>
        /// <param name="interval"></param>
        /// <param name="viewFocus"></param>
        /// <param name="radius"></param>
        /// <param name="nextIn"></param>
        /// <returns></returns>
        private Point X2EndToCanvasPoint(TCCourseLapping course, Size canvasSize, float interval, PointF viewFocus, float radius, Int32 nextIn)
        {
            if (course.IsLinear())
            {
                var p = GridCenterToCanvasPoint(course.X2, course.Y, canvasSize, interval, viewFocus);
                return new Point(p.X + (int)(interval * 0.5f), p.Y - (int)radius);
            }
            else
            {
                var c = X2CenterToCanvasPoint(course, canvasSize, interval, viewFocus);
                // The sweep angle is offset by -90 because the arcs start at the top of the circle
                // (-90 degrees in GDI+ DrawArc). The end point is measured from that start.
                float angle = CalcX2SweepAngle(course, nextIn) - 90;
                return CalcArcPoint(c, radius, angle);
            }
        }

        /// <summary>
        /// Calculates a start of stitch from course and canvas point.
        /// </summary>
        /// <param name="course"></param>
        /// <param name="canvasSize"></param>
        /// <param name="interval"></param>
        /// <param name="viewFocus"></param>
        /// <param name="radius"></param>
        /// <param name="prevOut"></param>
        /// <returns></returns>
        private Point X1StartToCanvasPoint(TCCourseLapping course, Size canvasSize, float interval, PointF viewFocus, float radius, Int32 prevOut)
        {
            if (course.IsLinear())
            {
                var p = GridCenterToCanvasPoint(new Point(course.X1, course.Y), canvasSize, interval, viewFocus);
                return new Point(p.X + (int)(interval * 0.5f), p.Y + (int)radius);
            }
            else
            {
                var c = X1CenterToCanvasPoint(course, canvasSize, interval, viewFocus);
                float angle = CalcX1SweepAngle(course, prevOut) - 90;
                return CalcArcPoint(c, radius, angle);
            }
        }

        /// <summary>
        /// Calculates a point of arc.
        /// </summary>
        /// <param name="center"></param>
        /// <param name="radius"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        private Point CalcArcPoint(Point center, float radius, float angle)
        {
            Point p = center;
            p.X += (int)(radius * Math.Cos(angle * Math.PI / 180));
            p.Y += (int)(radius * Math.Sin(angle * Math.PI / 180));
            return p;
        }

        /// <summary>
        /// Calculates a sweep angle of stitch start at X1 with method of check previous end point.
        /// </summary>
        /// <param name="course"></param>
        /// <param name="prevOut"></param>
        /// <returns></returns>
        private float CalcX1SweepAngle(TCCourseLapping course, Int32 prevOut)
        {
            if (course.IsLinear())
            {
                return 0;
            }
            else
            {
                if (course.IsClockWise())
                {
                    // The three cases give the start angle depending on whether the yarn arrives
                    // from a higher needle, the same needle or a lower one. Counter-clockwise
                    // loops mirror the signs.
                    if (prevOut > course.X1) { return -30; }
                    if (prevOut == course.X1) { return -90; }
                    return -150;
                }
                else
                {
                    if (prevOut > course.X1) { return 150; }
                    if (prevOut == course.X1) { return 90; }
                    return 30;
                }
            }
        }

        /// <summary>
        /// Calculates a sweep angle of stitch end at X1 with method of check next start point.
        /// </summary>
        /// <param name="course"></param>
        /// <param name="nextIn"></param>
        /// <returns></returns>
        private float CalcX2SweepAngle(TCCourseLapping course, Int32 nextIn)
        {
            if (course.IsLinear())
            {
                return 0;
            }
            else
            {
                if (course.IsClockWise())
                {
                    if (nextIn - 1 > course.X2) { return 210; }
                    if (nextIn - 1 == course.X2) { return 270; }
                    return 90;
                }
                else
                {
                    // The counter-clockwise end angle, chosen by where the next course enters
                    // relative to X2. Clockwise loops use the positive angles above.
                    if (nextIn + 1 > course.X2) { return -90; }
                    if (nextIn + 1 == course.X2) { return -270; }
                    return -210;
                }
            }
        }

        /// <summary>
        /// Index of snail calculation.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private Point CalcSnailDelta(Int32 index)
        {
            // Maps a chainlink index to a per-chainlink pixel offset so overlapping chainlinks are
            // drawn slightly apart, walking outward from the origin in a square spiral. A negative
            // index returns {0, 0}.
            Point s = new Point();

            // If error
            if (index < 0) { return s; }

            // square root
            var sqrI = (Int32)Math.Sqrt(index + 1);
            // Example: index 4 gives sqrI = (int)sqrt(5) = 2 and restI = 5 - 4 = 1. sqrI is even,
            // so s0 = {1, -1}, and restI <= sqrI gives {1 + 1 - 1, -1 - 1} = {1, -2}.
            var restI = index + 1 - sqrI * sqrI;
            // An even root completes a ring ending at {n/2, -n/2}, and an odd root one ending at
            // {-(n-1)/2, n/2}. restI then steps along the two sides of the next ring: the first
            // sqrI steps go horizontally, the rest vertically.
            if (sqrI % 2 == 0)
            {
                var s0 = new Point(sqrI / 2, -(sqrI / 2));
                if (restI == 0) { s = s0; }
                else if (restI <= sqrI) { s = new Point(s0.X + 1 - restI, s0.Y - 1); }
                else { s = new Point(s0.X - sqrI, s0.Y - 2 + (restI - sqrI)); }
            }
            else
            {
                var s1 = new Point(-((sqrI - 1) / 2), sqrI / 2);
                if (restI == 0) { s = s1; }
                else if (restI <= sqrI) { s = new Point(s1.X - 1 + restI, s1.Y + 1); }
                else { s = new Point(s1.X + sqrI, s1.Y + 2 - (restI - sqrI)); }
            }
            return s;
        }

        #endregion
    }
}
