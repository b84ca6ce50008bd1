/*
 * Multi-binding converter that draws a circular progress ring into a DrawingBrush. It expects, in
 * order: a double progress on a 0 to 100 scale, the bar brush, the background brush, and a double
 * width. Below 100 it draws a full background ring plus a filled band running clockwise from
 * twelve o'clock with rounded ends; at 100 it draws the whole ring in the bar brush. Convert
 * stores the brushes, radius and centre in fields that the drawing helpers then read, so it must
 * run before them.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using static System.Math;

namespace SOLLEVO.UIStandard
{
    internal class ValueToProcessConverter : IMultiValueConverter
    {
        /// <summary>
        ///     笔触粗细
        /// </summary>
        public static readonly double Thickness = 4;

        private SolidColorBrush _barBrush;
        private SolidColorBrush _backBrush;
        private Point _centerPoint;
        /// <summary>
        /// Tolerance for treating progress as exactly full.
        /// </summary>
        private double _eps = 1e-9;
        private double _radius;

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Progress must arrive as a boxed double; an int or a string throws ArgumentException.
            var process = value[0];
            double d;
            if (process is double)
            {
                d = (double)process;
            }
            else
            {
                throw new ArgumentException();
            }

            var brush = value[1] as SolidColorBrush;
            if (brush == null) throw new ArgumentException();

            var backBrush = value[2] as SolidColorBrush;
            if (backBrush == null) throw new ArgumentException();

            _barBrush = brush;
            _backBrush = backBrush;

            // Values above 100 become 100, which selects the full-ring branch.
            var progress = d > 100 ? 100 : d;

            var width = (double)value[3];

            // Example: width 40 gives radius 20 and centre (20,20); with Thickness 4 the stroke
            // spans 18 to 22 from the centre.
            _radius = width / 2;
            _centerPoint = new Point(_radius, _radius);
            return DrawBrush(progress, 100, _radius, _radius,Thickness);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///     通过角度找到相应的坐标坐标
        /// </summary>
        /// <param name="centerPoint">中心点</param>
        /// <param name="r">半径</param>
        /// <param name="angel">角度</param>
        /// <returns>坐标</returns>
        private Point GetPointByAngle(Point centerPoint, double r, double angle)
        {
            // The angle is in degrees, clockwise from twelve o'clock; y subtracts the cosine
            // because screen y grows downward. Example: centre (20,20), r 22 and angle 90 give
            // (42,20).
            return new Point
            {
                X = Sin(angle * PI / 180) * r + centerPoint.X,
                Y = centerPoint.Y - Cos(angle * PI / 180) * r
            };
        }

        private Geometry DrawingArcGeometry(Point bigFirstPoint, Point bigSecondPoint, Point smallFirstPoint,
            Point smallSecondPoint, double bigRadius, double smallRadius,
            bool isLargeArc)
        {
            // The closed outline runs along the outer arc clockwise to the end angle, over a cap
            // to the inner circle, back along the inner arc counter-clockwise, then over a cap to
            // the start. The caps have radius 2, half of Thickness 4, so they are semicircles.
            var pathFigure = new PathFigure { IsClosed = true };
            pathFigure.StartPoint = bigFirstPoint;
            pathFigure.Segments.Add(new ArcSegment
            {
                Point = bigSecondPoint,
                IsLargeArc = isLargeArc,
                Size = new Size(bigRadius, bigRadius),
                SweepDirection = SweepDirection.Clockwise
            });
            pathFigure.Segments.Add(new ArcSegment
            {
                Point = smallSecondPoint,
                IsLargeArc = false,
                Size = new Size(2.0, 2.0),
                SweepDirection = SweepDirection.Clockwise
            });
            pathFigure.Segments.Add(new ArcSegment
            {
                Point = smallFirstPoint,
                IsLargeArc = isLargeArc,
                Size = new Size(smallRadius, smallRadius),
                SweepDirection = SweepDirection.Counterclockwise
            });
            pathFigure.Segments.Add(new ArcSegment
            {
                Point = bigFirstPoint,
                IsLargeArc = false,
                Size = new Size(2.0, 2.0),
                SweepDirection = SweepDirection.Clockwise
            });
            return new PathGeometry { Figures = { pathFigure } };
        }


        private Geometry GetGeometry(double value, double maxValue, double radiusX, double thickness)
        {
            var arcFlag = false;
            // Example: 75 of 100 gives 270 degrees; above 180 the large-arc flag makes the arcs
            // take the long way round.
            var angle = value / maxValue * 360;
            if (angle > 180)
            {
                arcFlag = true;
            }

            var bigRadius = radiusX + thickness / 2; //大的radius，通过改变radius来进行调节画出的弧线是在Circle的内圈，还是外圈
            var smallRadius = radiusX - thickness / 2; // 小的radius
            var bigFirstPoint = GetPointByAngle(_centerPoint, bigRadius, 0);
            var bigSecondPoint = GetPointByAngle(_centerPoint, bigRadius, angle);
            var smallFirstPoint = GetPointByAngle(_centerPoint, smallRadius, 0);
            var smallSecondPoint = GetPointByAngle(_centerPoint, smallRadius, angle);

            return DrawingArcGeometry(bigFirstPoint, bigSecondPoint, smallFirstPoint, smallSecondPoint, bigRadius,
                smallRadius, arcFlag);
        }

        private void DrawingGeometry(DrawingContext drawingContext, double value, double maxValue, double radiusX, double radiusY, double thickness)
        {
            // A 360-degree arc would start and end at the same point, which an ArcSegment does not
            // draw, so full progress is drawn as an ellipse instead.
            if (Abs(value - maxValue) > _eps)
            {
                drawingContext.DrawEllipse(null, new Pen(_backBrush, thickness), _centerPoint, radiusX, radiusY);
                // The default Pen has no brush, so the band is filled without an outline.
                drawingContext.DrawGeometry(_barBrush, new Pen(), GetGeometry(value, maxValue, radiusX, thickness));
            }
            else
            {
                drawingContext.DrawEllipse(null, new Pen(_barBrush, thickness), _centerPoint, radiusX, radiusY);
            }

            // Closing the context commits the drawn content to its DrawingGroup or DrawingVisual.
            drawingContext.Close();
        }

        private Visual DrawShape(double value, double maxValue, double radiusX, double radiusY, double thickness)
        {
            var dv = new DrawingVisual();
            var drawingContext = dv.RenderOpen();
            DrawingGeometry(drawingContext, value, maxValue, radiusX, radiusY, thickness);
            return dv;
        }
        
        private Brush DrawBrush(double value, double maxValue, double radiusX, double radiusY, double thickness)
        {
            var drawingGroup = new DrawingGroup();
            var drawingContext = drawingGroup.Open();
            DrawingGeometry(drawingContext, value, maxValue, radiusX, radiusY, thickness);
            // A DrawingBrush stretches to fill by default, so the ring scales to the target.
            return new DrawingBrush(drawingGroup);
        }
    }
}
