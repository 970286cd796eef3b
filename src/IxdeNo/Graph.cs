/*
 * Draws a multi-channel line chart in WPF from fixed-length value buffers. Graph builds a
 * transparent Grid holding one canvas for grid lines and, above it, one canvas per channel. It
 * owns one ChannelData per channel, each wrapping a DataStorage of the same length. Callers fill
 * the buffers and set channel and grid line options, then call Refresh, which clears and rebuilds
 * every canvas from the current values and the canvases' rendered sizes. Those sizes come from
 * ActualWidth and ActualHeight, so nothing useful is drawn until the Grid has been laid out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxdeNo
{
    class Graph
    {
        /// <summary>
        /// Fixed at construction; the channel arrays and every buffer are sized from these values
        /// and never resized.
        /// </summary>
        private int _dataCount = 0;
        private int _chCount = 0;
        public ChannelData[] ChData;

        public Grid GraphPanel;
        private Canvas[] _linePanel;
        private Canvas _gridLinePanel;

        #region GridLine

        private int _gridLineCount = 1;
        private SolidColorBrush _gridLineColor = new SolidColorBrush(Colors.Gray);
        private Line[] _gridLine;
        private Boolean _gridLineVisible = false;
        private double _gridLineThickness = 1;
        #endregion

        public Graph(int channelCount, int dataCount)
        {
            this._chCount = channelCount;
            this._dataCount = dataCount;
            ChData_Initialize(this._chCount, this._dataCount);
            Panel_Initialize(this._chCount);
        }

        public int DataCount
        {
            get { return this._dataCount; }
        }

        public int ChCount
        {
            get { return this._chCount; }
        }

        /// <summary>
        /// Grid lines are redrawn first, then each channel in index order.
        /// </summary>
        public void Refresh()
        {
            GridLine_Create();
            for (int i = 0; i < this._chCount; i++)
            {
                Line_Create(i);
            }
        }

        #region Channel Data
        private void ChData_Initialize(int channelCount, int dataCount)
        {
            this.ChData = new ChannelData[channelCount];
            for (int i = 0; i < channelCount; i++)
                this.ChData[i] = new ChannelData(dataCount);
        }
        #endregion

        #region Line
        /// <summary>
        /// Index 0 is plotted at the right edge and higher indices step left. DataStorage.Add puts
        /// the newest value at index 0, so the newest point appears on the right. For a hidden
        /// channel, the canvas is only cleared.
        /// </summary>
        private void Line_Create(int channelNo)
        {
            _linePanel[channelNo].Children.Clear();

            if (ChData[channelNo].Visible)
            {
                double drawAreaWidth = _linePanel[channelNo].ActualWidth;
                double drawAreaHeight = _linePanel[channelNo].ActualHeight;
                double scaleMax = ChData[channelNo].ScaleMax;
                double scaleMin = ChData[channelNo].ScaleMin;

                    double point_Y = 0;
                    double point_X = 0;

                    PathFigure myPath = new PathFigure();
                    for (int i = 0; i < ChData[channelNo].DataCount; i++)
                    {
                        if (i == 0)
                        {
                            point_X = drawAreaWidth;
                            point_Y = GetPosition_Y(drawAreaHeight, scaleMax, scaleMin, ChData[channelNo].Value.Get(i));
                            myPath.StartPoint = new Point(point_X, point_Y);
                        }
                        else
                        {
                            // Example: a width of 300 and a DataCount of 4 give steps of 100, so
                            // indices 1, 2 and 3 land at x 200, 100 and 0.
                            point_X = GetPosition_X(drawAreaWidth, ChData[channelNo].DataCount - 1, i);
                            point_X = -point_X + drawAreaWidth;
                            point_Y = GetPosition_Y(drawAreaHeight, scaleMax, scaleMin, ChData[channelNo].Value.Get(i));
                            myPath.Segments.Add(new LineSegment(new Point(point_X, point_Y), true));
                        }
                    }

                    Path linePath = new Path();
                    linePath.Width = drawAreaWidth;
                    linePath.Height = drawAreaHeight;
                    // The path takes the channel's thickness, color and dash pattern as they are
                    // during this Refresh; later changes show only after the next Refresh.
                    linePath.StrokeThickness = ChData[channelNo].LineThickness;
                    linePath.Stroke = ChData[channelNo].LineColor;
                    linePath.StrokeDashArray = ChData[channelNo].GetLineTypeValue();

                    PathGeometry myPathGeometry = new PathGeometry();
                    myPathGeometry.Figures.Add(myPath);

                    linePath.Data = myPathGeometry;

                    _linePanel[channelNo].Children.Add(linePath);
            }
        }
        /// <summary>
        /// Scales an index to a fraction of the width and clamps the result into the range 0 to
        /// drawAreaWidth.
        /// </summary>
        private double GetPosition_X(double drawAreaWidth, double dataCount, double value)
        {
            double rtnValue = drawAreaWidth / dataCount * value;
            if (rtnValue > drawAreaWidth)
                rtnValue = drawAreaWidth;
            if (rtnValue < 0)
                rtnValue = 0;
            return rtnValue;
        }
        /// <summary>
        /// Maps scaleMin to the bottom and scaleMax to the top, because canvas y grows downward. It
        /// then clamps, so out-of-range values sit on the edge. Example: height 200, scale 0 to 14,
        /// value 7 gives 100 from the bottom, which is y 100. Value 20 gives 285.7, which flips to
        /// -85.7 and is clamped to 0.
        /// </summary>
        private double GetPosition_Y(double drawAreaHeight, double scaleMax, double scaleMin, double value)
        {
            double rtnValue = drawAreaHeight / (scaleMax - scaleMin) * (value - scaleMin);
            rtnValue = -rtnValue + drawAreaHeight;
            if (rtnValue > drawAreaHeight)
                rtnValue = drawAreaHeight;
            if (rtnValue < 0)
                rtnValue = 0;
            return rtnValue;
        }
        #endregion

        #region Gridline
        /// <summary>
        /// The grid line setters only store values; nothing is redrawn until Refresh.
        /// </summary>
        public int GridLineCount
        {
            get { return this._gridLineCount; }
            set
            {
                this._gridLineCount = value;
            }
        }
        public SolidColorBrush GridLineColor
        {
            get { return this._gridLineColor; }
            set
            {
                this._gridLineColor = value;
            }
        }
        public Boolean GridLineVisible
        {
            get { return this._gridLineVisible; }
            set
            {
                this._gridLineVisible = value;
            }
        }
        public double GridLineThickness
        {
            get { return this._gridLineThickness; }
            set
            {
                this._gridLineThickness = value;
            }
        }
        /// <summary>
        /// Draws GridLineCount horizontal lines spaced evenly inside the panel, with a gap above
        /// the first line and below the last. Example: height 300 and a count of 2 give spacing
        /// 100, so the lines are at y 100 and 200.
        /// </summary>
        private void GridLine_Create()
        {
            _gridLinePanel.Children.Clear();
            if (GridLineCount < 1)
            {
                _gridLine = null;
                return;
            }

            if (!GridLineVisible)
            {
                _gridLine = null;

                return;
            }

            double gridLineSpacing = _gridLinePanel.ActualHeight / (_gridLineCount + 1);
            _gridLine = new Line[_gridLineCount];

            for (int i = 0; i < _gridLine.Length; i++)
            {
                _gridLine[i] = new Line();
                _gridLine[i].Y1 = gridLineSpacing * (i + 1);
                _gridLine[i].Y2 = _gridLine[i].Y1;
                _gridLine[i].X1 = 0;
                _gridLine[i].X2 = _gridLinePanel.ActualWidth;
                _gridLine[i].Stroke = this._gridLineColor;
                _gridLine[i].StrokeThickness = _gridLineThickness;
                _gridLinePanel.Children.Add(_gridLine[i]);
            }
        }
        #endregion

        /// <summary>
        /// Later children in the Grid are drawn on top, so channel lines sit above the grid lines
        /// and a higher channel index sits above a lower one. All canvases share the one Grid cell
        /// and so cover the same area.
        /// </summary>
        private void Panel_Initialize(int channelCount)
        {
            this.GraphPanel = new Grid();
            GraphPanel.Background = Brushes.Transparent;
            GraphPanel.ShowGridLines = false;

            _gridLinePanel = new Canvas();
            _gridLinePanel.Background = Brushes.Transparent;
            GraphPanel.Children.Add(_gridLinePanel);



            _linePanel = new Canvas[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                _linePanel[i] = new Canvas();
                _linePanel[i].Background = Brushes.Transparent;
                GraphPanel.Children.Add(_linePanel[i]);
            }
        }
    }

    class ChannelData
    {
        private int _dataCount = 0;
        public DataStorage<double> Value;

        /// <summary>
        /// New channels start hidden, scaled 0 to 100, with a 1-unit solid black line.
        /// </summary>
        public ChannelData(int DataCount)
        {
            this._dataCount = DataCount;
            Value = new DataStorage<double>(this._dataCount);
            this.Visible = false;
            this.ScaleMax = 100;
            this.ScaleMin = 0;
            this.LineColor = Brushes.Black;
            this.LineType = LineTypeList.Solid;
            this.LineThickness = 1;
        }

        public int DataCount
        {
            get { return this._dataCount; }
        }

        public Boolean Visible { get; set; }
        public double ScaleMax { get; set; }
        public double ScaleMin { get; set; }
        public SolidColorBrush LineColor { get; set; }
        public LineTypeList LineType { get; set; }
        public double LineThickness { get; set; }

        public enum LineTypeList
        {
            Solid = 0,
            Dot = 1
        }
        /// <summary>
        /// Solid returns null, which WPF draws as an unbroken stroke. Dot returns dash and gap
        /// lengths of 1, which WPF measures in multiples of the stroke thickness.
        /// </summary>
        public DoubleCollection GetLineTypeValue()
        {
            DoubleCollection doubleCollection = new DoubleCollection();
            switch (LineType)
            {
                case LineTypeList.Solid:
                    doubleCollection = null;
                    break;
                case LineTypeList.Dot:
                    doubleCollection = new DoubleCollection() { 1, 1 };
                    break;
            }
            return doubleCollection;
        }

    }

    /// <summary>
    /// A fixed-size buffer that keeps the newest value at index 0.
    /// </summary>
    class DataStorage<Type>
    {
        #region Variables
        private Type[] _Value;
        private int _PointCount;

        #endregion

        #region Constructor
        public DataStorage(int PointCount)
        {
            this._Value = new Type[PointCount];
            this._PointCount = PointCount;
        }

        #endregion

        #region Method
        /// <summary>
        /// Shifts every element up one index, dropping the last, then stores the new value at index
        /// 0, so each call costs one pass over the whole buffer. With a size of 0, the store at
        /// index 0 throws.
        /// </summary>
        public void Add(Type AddValue)
        {
            for (int i = (_PointCount - 1); i > 0; i--)
            {
                _Value[i] = _Value[i - 1];
            }
            _Value[0] = AddValue;
        }
        public void Insert(Type Insert, int Point)
        {
            _Value[Point] = Insert;
        }
        /// <summary>
        /// Stores the given array itself as the buffer, so later changes the caller makes through
        /// that array show here.
        /// </summary>
        public void AllDataSet(Type[] DataArray)
        {
            _Value = DataArray;
        }
        /// <summary>
        /// Replaces the buffer with a new one of the original size holding default values, which is
        /// 0 for numbers.
        /// </summary>
        public void Clear()
        {
            _Value = new Type[_PointCount];
        }
        #endregion

        #region Property
        public Type Get(int Point)
        {
            return _Value[Point];
        }
        #endregion
    }


}
