/*
 * Registers attached dependency properties on ControlsHelper, each a static field created once
 * when the type is initialized, with a static Get and Set pair that reads or writes that property
 * on whatever element is passed in. The Get methods return the element's effective value, so a
 * value from a local setting, a style setter or a trigger comes back the same way, and the
 * registered default is used only when none applies. Because the metadata is plain
 * PropertyMetadata with no inheritance option, a value set on a parent does not flow down to its
 * children. The properties are independent of each other, so setting one never changes another.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SideSlipService
{
    /// <summary>
    /// Attached properties that let styles and templates carry extra values (content, brushes,
    /// images, sizes, scroll bar modes) on any element without subclassing it. Each Get and Set
    /// pair must keep its name matching the registered name so XAML can resolve it.
    /// </summary>
    public class ControlsHelper
    {
        /// <summary>
        /// Typed as object so it can hold either a control or plain content; the default is null,
        /// so a template reading it must handle an unset value.
        /// </summary>
        public static readonly DependencyProperty ContentControlProperty = DependencyProperty.RegisterAttached("ContentControl", typeof(object), typeof(ControlsHelper), new PropertyMetadata(null));
        public static object GetContentControl(DependencyObject obj)
        {
            // When nothing sets this on the element, the null default is returned, and callers get
            // null rather than an exception.
            return obj.GetValue(ContentControlProperty);
        }
        public static void SetContentControl(DependencyObject obj, object value)
        {
            obj.SetValue(ContentControlProperty, value);
        }

        /// <summary>
        /// The default is null, not an empty string, so a binding that reads this gets null until
        /// it is set.
        /// </summary>
        public static readonly DependencyProperty ContentTextProperty = DependencyProperty.RegisterAttached("ContentText", typeof(string), typeof(ControlsHelper), new PropertyMetadata((object) null));
        /// <summary>
        /// The cast to string accepts null, so an unset element reads as null here instead of
        /// failing.
        /// </summary>
        public static string GetContentText(DependencyObject obj)
        {
            return (string)obj.GetValue(ContentTextProperty);
        }
        public static void SetContentText(DependencyObject obj, string value)
        {
            obj.SetValue(ContentTextProperty, value);
        }

        /// <summary>
        /// A second string slot, separate from ContentText and with the same null default, so a
        /// template can show two texts from one element.
        /// </summary>
        public static readonly DependencyProperty ContentText2Property = DependencyProperty.RegisterAttached("ContentText2", typeof(string), typeof(ControlsHelper), new PropertyMetadata((object)null));
        public static string GetContentText2(DependencyObject obj)
        {
            return (string)obj.GetValue(ContentText2Property);
        }
        public static void SetContentText2(DependencyObject obj, string value)
        {
            obj.SetValue(ContentText2Property, value);
        }

        /// <summary>
        /// No default value is given here, so an unset element reads the default of the FontWeight
        /// struct, not the element's own inherited font weight.
        /// </summary>
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.RegisterAttached("FontWeight", typeof(FontWeight), typeof(ControlsHelper), new PropertyMetadata(null));
        public static FontWeight GetFontWeight(DependencyObject obj)
        {
            return (FontWeight)obj.GetValue(FontWeightProperty);
        }
        public static void SetFontWeight(DependencyObject obj, FontWeight value)
        {
            obj.SetValue(FontWeightProperty, value);
        }

        /// <summary>
        /// The default brush instance is created once at registration and shared by every element
        /// that never sets this property, so it must not be modified in place.
        /// </summary>
        public static readonly DependencyProperty NormalBrushProperty = DependencyProperty.RegisterAttached("NormalBrush", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
        /// <summary>
        /// Setting a brush replaces the shared transparent default for this element only; every
        /// other unset element still reads the shared instance.
        /// </summary>
        public static void SetNormalBrush(DependencyObject element, Brush value)
        {
            element.SetValue(NormalBrushProperty, value);
        }
        public static Brush GetNormalBrush(DependencyObject element)
        {
            // An unset element returns the registration-time transparent brush, the same object
            // for every such element, so comparing by reference cannot tell two unset elements
            // apart.
            return (Brush)element.GetValue(NormalBrushProperty);
        }

        /// <summary>
        /// Same shared transparent default as NormalBrush; an unset pressed state draws nothing
        /// instead of failing.
        /// </summary>
        public static readonly DependencyProperty PressedBrushProperty = DependencyProperty.RegisterAttached("PressedBrush", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
        public static void SetPressedBrush(DependencyObject element, Brush value)
        {
            element.SetValue(PressedBrushProperty, value);
        }
        public static Brush GetPressedBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(PressedBrushProperty);
        }

        /// <summary>
        /// Shared transparent default; an unset hover state stays invisible.
        /// </summary>
        public static readonly DependencyProperty HoverBrushProperty = DependencyProperty.RegisterAttached("HoverBrush", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
        public static void SetHoverBrush(DependencyObject element, Brush value)
        {
            element.SetValue(HoverBrushProperty, value);
        }
        public static Brush GetHoverBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(HoverBrushProperty);
        }

        /// <summary>
        /// Shared transparent default; an unset disabled state stays invisible.
        /// </summary>
        public static readonly DependencyProperty DisabledBrushProperty = DependencyProperty.RegisterAttached("DisabledBrush", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
        public static void SetDisabledBrush(DependencyObject element, Brush value)
        {
            element.SetValue(DisabledBrushProperty, value);
        }
        public static Brush GetDisabledBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(DisabledBrushProperty);
        }

        /// <summary>
        /// The default is null, unlike the state brushes above, so a template must treat an unset
        /// value as "no brush".
        /// </summary>
        public static readonly DependencyProperty ContentBrush1Property = DependencyProperty.RegisterAttached("ContentBrush1", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(null));
        public static void SetContentBrush1(DependencyObject element, Brush value)
        {
            element.SetValue(ContentBrush1Property, value);
        }
        public static Brush GetContentBrush1(DependencyObject element)
        {
            return (Brush)element.GetValue(ContentBrush1Property);
        }

        /// <summary>
        /// A second brush slot with the same null default as ContentBrush1; the two are set and
        /// read separately.
        /// </summary>
        public static readonly DependencyProperty ContentBrush2Property = DependencyProperty.RegisterAttached("ContentBrush2", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(null));
        public static void SetContentBrush2(DependencyObject element, Brush value)
        {
            element.SetValue(ContentBrush2Property, value);
        }
        public static Brush GetContentBrush2(DependencyObject element)
        {
            return (Brush)element.GetValue(ContentBrush2Property);
        }

        /// <summary>
        /// Null by default like the content brushes, so, unlike the state brushes, an unset
        /// foreground gives no brush at all rather than a transparent one.
        /// </summary>
        public static readonly DependencyProperty ForegroundBrushProperty = DependencyProperty.RegisterAttached("ForegroundBrush", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(null));
        public static void SetForegroundBrush(DependencyObject element, Brush value)
        {
            element.SetValue(ForegroundBrushProperty, value);
        }
        public static Brush GetForegroundBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(ForegroundBrushProperty);
        }

        /// <summary>
        /// A default of 0.0 means an unset element gets zero width wherever a template binds to
        /// this, so it must be set to be seen.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty = DependencyProperty.RegisterAttached("ContentWidth", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));
        public static void SetContentWidth(DependencyObject element, double value)
        {
            element.SetValue(ContentWidthProperty, value);
        }
        public static double GetContentWidth(DependencyObject element)
        {
            // The stored value is always a boxed double, because the setter's parameter is double:
            // SetContentWidth(element, 5) stores 5.0, so this unboxing cast cannot meet an int.
            return (double)element.GetValue(ContentWidthProperty);
        }

        /// <summary>
        /// Same 0.0 default as ContentWidth, so a template that binds a height to this gives an
        /// unset element zero height.
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty = DependencyProperty.RegisterAttached("ContentHeight", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));
        public static void SetContentHeight(DependencyObject element, double value)
        {
            element.SetValue(ContentHeightProperty, value);
        }
        public static double GetContentHeight(DependencyObject element)
        {
            return (double)element.GetValue(ContentHeightProperty);
        }

        /// <summary>
        /// With the 0.0 default, a template that binds a corner radius to this draws square corners
        /// until it is set.
        /// </summary>
        public static readonly DependencyProperty RadiusXProperty = DependencyProperty.RegisterAttached("RadiusX", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));
        public static void SetRadiusX(DependencyObject element, double value)
        {
            element.SetValue(RadiusXProperty, value);
        }
        public static double GetRadiusX(DependencyObject element)
        {
            return (double)element.GetValue(RadiusXProperty);
        }

        /// <summary>
        /// Set separately from RadiusX; setting RadiusX to 4 and leaving this at 0.0 gives unequal
        /// radii on the two axes.
        /// </summary>
        public static readonly DependencyProperty RadiusYProperty = DependencyProperty.RegisterAttached("RadiusY", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));
        public static void SetRadiusY(DependencyObject element, double value)
        {
            element.SetValue(RadiusYProperty, value);
        }
        public static double GetRadiusY(DependencyObject element)
        {
            return (double)element.GetValue(RadiusYProperty);
        }

        /// <summary>
        /// The first of four independent image slots, all with a null default, so a template can
        /// show up to four images from one element; a template binding to an unset slot shows no
        /// image.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.RegisterAttached("Image", typeof(ImageSource), typeof(ControlsHelper), new PropertyMetadata((object)null));
        public static ImageSource GetImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(ImageProperty);
        }
        public static void SetImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(ImageProperty, value);
        }

        /// <summary>
        /// Separate from Image, so different images can be set on the same element and chosen
        /// between by a template.
        /// </summary>
        public static readonly DependencyProperty Image2Property = DependencyProperty.RegisterAttached("Image2", typeof(ImageSource), typeof(ControlsHelper), new PropertyMetadata((object)null));
        public static ImageSource GetImage2(DependencyObject element)
        {
            return (ImageSource)element.GetValue(Image2Property);
        }
        public static void SetImage2(DependencyObject element, ImageSource value)
        {
            element.SetValue(Image2Property, value);
        }

        /// <summary>
        /// Same null default as the other image slots; the setter here is declared before the
        /// getter, which makes no difference to XAML lookup.
        /// </summary>
        public static readonly DependencyProperty Image3Property = DependencyProperty.RegisterAttached("Image3", typeof(ImageSource), typeof(ControlsHelper), new PropertyMetadata(null));
        public static void SetImage3(DependencyObject element, ImageSource value)
        {
            element.SetValue(Image3Property, value);
        }
        public static ImageSource GetImage3(DependencyObject element)
        {
            return (ImageSource)element.GetValue(Image3Property);
        }

        /// <summary>
        /// The last image slot; like the others it holds an ImageSource reference.
        /// </summary>
        public static readonly DependencyProperty Image4Property = DependencyProperty.RegisterAttached("Image4", typeof(ImageSource), typeof(ControlsHelper), new PropertyMetadata(null));
        public static void SetImage4(DependencyObject element, ImageSource value)
        {
            element.SetValue(Image4Property, value);
        }
        public static ImageSource GetImage4(DependencyObject element)
        {
            return (ImageSource)element.GetValue(Image4Property);
        }

        /// <summary>
        /// Thickness is a value type, so each element gets its own zero-margin default with no
        /// sharing concerns.
        /// </summary>
        public static readonly DependencyProperty DistanceProperty = DependencyProperty.RegisterAttached("Distance", typeof(Thickness), typeof(ControlsHelper), new PropertyMetadata(new Thickness(0, 0, 0, 0)));
        public static void SetDistance(DependencyObject element, Thickness value)
        {
            element.SetValue(DistanceProperty, value);
        }
        public static Thickness GetDistance(DependencyObject element)
        {
            return (Thickness)element.GetValue(DistanceProperty);
        }

        /// <summary>
        /// A second Thickness slot with the same zero default as Distance, set and read separately
        /// from it.
        /// </summary>
        public static readonly DependencyProperty SpaceProperty =
            DependencyProperty.RegisterAttached("Space", typeof(Thickness), typeof(ControlsHelper),
                                                new PropertyMetadata(new Thickness(0, 0, 0, 0)));
        public static void SetSpace(DependencyObject element, Thickness value)
        {
            element.SetValue(SpaceProperty, value);
        }
        public static Thickness GetSpace(DependencyObject element)
        {
            return (Thickness)element.GetValue(SpaceProperty);
        }

        /// <summary>
        /// A single double, unrelated to RadiusX, RadiusY and CornerRadius; setting one of those
        /// leaves this at its own value.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.RegisterAttached("Radius", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));
        public static void SetRadius(DependencyObject element, double value)
        {
            element.SetValue(RadiusProperty, value);
        }
        public static double GetRadius(DependencyObject element)
        {
            return (double)element.GetValue(RadiusProperty);
        }

        /// <summary>
        /// new CornerRadius(0) sets all four corners to zero; a single value such as new
        /// CornerRadius(5) would give all four corners 5.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(ControlsHelper), new PropertyMetadata(new CornerRadius(0)));
        public static CornerRadius GetCornerRadius(DependencyObject obj)
        {
            return (CornerRadius)obj.GetValue(CornerRadiusProperty);
        }
        public static void SetCornerRadius(DependencyObject obj, CornerRadius value)
        {
            // CornerRadius is a struct, so the value is copied when boxed into the property, and
            // changing the caller's copy afterwards does not change what the element holds.
            obj.SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// A default of 0.0 makes an element fully transparent wherever a template binds opacity to
        /// this before it is set.
        /// </summary>
        public static readonly DependencyProperty ControlOpacityProperty = DependencyProperty.RegisterAttached("ControlOpacity", typeof (double), typeof (ControlsHelper), new PropertyMetadata(0.0));
        public static void SetControlOpacity(DependencyObject element, double value)
        {
            element.SetValue(ControlOpacityProperty, value);
        }
        public static double GetControlOpacity(DependencyObject element)
        {
            return (double) element.GetValue(ControlOpacityProperty);
        }

        /// <summary>
        /// A second opacity slot with the same 0.0 default as ControlOpacity, so an element bound
        /// to this stays invisible until it is set, whatever ControlOpacity holds.
        /// </summary>
        public static readonly DependencyProperty ControlOpacity1Property =
            DependencyProperty.RegisterAttached("ControlOpacity1", typeof (double), typeof (ControlsHelper),
                new PropertyMetadata(0.0));
        public static void SetControlOpacity1(DependencyObject element, double value)
        {
            element.SetValue(ControlOpacity1Property, value);
        }
        public static double GetControlOpacity1(DependencyObject element)
        {
            return (double)element.GetValue(ControlOpacity1Property);
        }

        /// <summary>
        /// Null by default, so a path bound to this draws nothing until a geometry is set.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.RegisterAttached("Geometry", typeof (Geometry), typeof (ControlsHelper),
                                                new PropertyMetadata(null));
        public static void SetGeometry(DependencyObject element, Geometry value)
        {
            element.SetValue(GeometryProperty, value);
        }
        /// <summary>
        /// The cast to Geometry accepts null, so an unset element reads as null rather than
        /// throwing.
        /// </summary>
        public static Geometry GetGeometry(DependencyObject element)
        {
            return (Geometry) element.GetValue(GeometryProperty);
        }

        /// <summary>
        /// A second geometry slot, separate from Geometry and also null by default, so a template
        /// can draw two shapes from one element.
        /// </summary>
        public static readonly DependencyProperty Geometry2Property =
            DependencyProperty.RegisterAttached("Geometry2", typeof (Geometry), typeof (ControlsHelper),
                new PropertyMetadata(null));
        public static void SetGeometry2(DependencyObject element, Geometry value)
        {
            element.SetValue(Geometry2Property, value);
        }
        public static Geometry GetGeometry2(DependencyObject element)
        {
            return (Geometry) element.GetValue(Geometry2Property);
        }

        /// <summary>
        /// The default is Disabled, not Auto, so scrolling stays off until it is set explicitly.
        /// </summary>
        public static readonly DependencyProperty HorBarVisibilityProperty =
            DependencyProperty.RegisterAttached("HorBarVisibility", typeof (ScrollBarVisibility), typeof (ControlsHelper),
                new PropertyMetadata(ScrollBarVisibility.Disabled));
        public static void SetHorBarVisibility(DependencyObject element, ScrollBarVisibility value)
        {
            // Passing Auto or Visible here is what turns horizontal scrolling on for a template
            // bound to this, since the default stays Disabled.
            element.SetValue(HorBarVisibilityProperty, value);
        }
        public static ScrollBarVisibility GetHorBarVisibility(DependencyObject element)
        {
            return (ScrollBarVisibility) element.GetValue(HorBarVisibilityProperty);
        }

        /// <summary>
        /// Same Disabled default as HorBarVisibility; the vertical and horizontal settings are
        /// stored apart, so turning one on leaves the other off.
        /// </summary>
        public static readonly DependencyProperty VerBarVisibilityProperty =
            DependencyProperty.RegisterAttached("VerBarVisibility", typeof (ScrollBarVisibility), typeof (ControlsHelper),
                new PropertyMetadata(ScrollBarVisibility.Disabled));
        public static void SetVerBarVisibility(DependencyObject element, ScrollBarVisibility value)
        {
            element.SetValue(VerBarVisibilityProperty, value);
        }
        public static ScrollBarVisibility GetVerBarVisibility(DependencyObject element)
        {
            return (ScrollBarVisibility) element.GetValue(VerBarVisibilityProperty);
        }
    }
}
