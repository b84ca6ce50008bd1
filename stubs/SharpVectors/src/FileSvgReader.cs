// Plain stand-in for SharpVectors (an SVG renderer, not served here and not rebuilt), with only
// what 006's view models call: FileSvgReader.GetDrawingGroup(path) turns the file's <path d="..">
// elements into filled geometries (WPF's path mini-language reads SVG path data). Other SVG
// elements, and a path whose fill or data it cannot read, are not drawn.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Renderers.Wpf
{
    public class WpfDrawingSettings
    {
        public CultureInfo CultureInfo { get; set; } = CultureInfo.CurrentCulture;

        public CultureInfo NeutralCultureInfo => CultureInfo.InvariantCulture;
    }
}

namespace SharpVectors.Converters
{
    public class FileSvgReader
    {
        private readonly WpfDrawingSettings _settings;

        public FileSvgReader(WpfDrawingSettings settings)
        {
            _settings = settings;
        }

        public DrawingGroup GetDrawingGroup(string svgFileName)
        {
            var shapes = new DrawingGroup();
            foreach (var path in XDocument.Load(svgFileName).Descendants().Where(e => e.Name.LocalName == "path"))
            {
                var data = (string)path.Attribute("d");
                if (string.IsNullOrWhiteSpace(data))
                {
                    continue;
                }
                var fill = (string)path.Attribute("fill");
                try
                {
                    var brush = fill == "none" ? null
                        : (Brush)new BrushConverter().ConvertFrom(null, _settings.CultureInfo, string.IsNullOrEmpty(fill) ? "Black" : fill);
                    shapes.Children.Add(new GeometryDrawing(brush, null, Geometry.Parse(data)));
                }
                catch (FormatException)
                {
                    // A fill or path data that it cannot read (url(#..), currentColor, rgb(..),
                    // arcs WPF rejects): that element is left out.
                }
            }
            return shapes;
        }
    }
}
