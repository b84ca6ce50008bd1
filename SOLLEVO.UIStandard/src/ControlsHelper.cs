/*
 * Defines attached dependency properties that styles and templates can set on any element to carry
 * extra values: text, state brushes, content brushes, sizes, radii, images, geometries,
 * thicknesses, orientation, scroll bar settings and visibility. Each property pairs a static
 * registration field with a Get and a Set accessor that only read or write the value in the
 * element's property store. None of these values changes rendering on its own; a template has to
 * bind to it. ClipCornerRadius is the only property with a change callback, which installs a
 * rounded RectangleGeometry clip and binds its Rect to the element's actual size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SOLLEVO.UIStandard
{
    /// <summary>
    /// 此类用于定义一些控件帮助属性
    /// </summary>
    public class ControlsHelper
    {
        #region ContentControlProperty

        /// <summary>
        /// 标识 ContentControl 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ContentControlProperty =
            DependencyProperty.RegisterAttached("ContentControl", typeof(object), typeof(ControlsHelper), new PropertyMetadata(null));

        /// <summary>
        /// Returns null when nothing was attached. The property is typed as object, so it can hold
        /// a string, an element or any other value.
        /// </summary>
        public static object GetContentControl(DependencyObject obj)
        {
            // A null obj throws NullReferenceException here, and the same holds for every accessor
            // in this class.
            return obj.GetValue(ContentControlProperty);
        }
        /// <summary>
        /// Stores a local value on obj. A local value takes precedence over style and template
        /// setters for this property on that element.
        /// </summary>
        public static void SetContentControl(DependencyObject obj, object value)
        {
            obj.SetValue(ContentControlProperty, value);
        }
        #endregion

        #region ContentText 属性
        /// <summary>
        /// 标识 ContentText 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ContentTextProperty =
            DependencyProperty.RegisterAttached("ContentText", typeof(string), typeof(ControlsHelper), new PropertyMetadata(null));

        /// <summary>
        /// 获取 ContentText 附加属性值。
        /// </summary>
        public static string GetContentText(DependencyObject obj)
        {
            // When the text was never set, the cast yields null, because the registered default is
            // null.
            return (string)obj.GetValue(ContentTextProperty);
        }
        /// <summary>
        /// Passing null gives readers the same result as an unset property, but it is still stored
        /// as a local value.
        /// </summary>
        public static void SetContentText(DependencyObject obj, string value)
        {
            obj.SetValue(ContentTextProperty, value);
        }
        #endregion

        #region ContentText2 属性
        /// <summary>
        /// 标识 ContentText2 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ContentText2Property =
            DependencyProperty.RegisterAttached("ContentText2", typeof(string), typeof(ControlsHelper), new PropertyMetadata(null));
        /// <summary>
        /// 获取 ContentText2 附加属性值。
        /// </summary>
        public static string GetContentText2(DependencyObject obj)
        {
            // This value is independent of ContentText: setting one never changes the other, and
            // an unset value reads as null.
            return (string)obj.GetValue(ContentText2Property);
        }
        /// <summary>
        /// Accepts any DependencyObject, so the text can be attached to elements that are not
        /// controls.
        /// </summary>
        public static void SetContentText2(DependencyObject obj, string value)
        {
            obj.SetValue(ContentText2Property, value);
        }
        #endregion

        #region FontWeight 属性
        /// <summary>
        /// new PropertyMetadata(null) binds to the change-callback overload, because a delegate
        /// type is a better match for null than object. No default value is given, so WPF uses the
        /// FontWeight type's default.
        /// </summary>
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.RegisterAttached("FontWeight", typeof(FontWeight), typeof(ControlsHelper), new PropertyMetadata(null));

        public static FontWeight GetFontWeight(DependencyObject obj)
        {
            // The stored value is a boxed FontWeight struct, and this cast unboxes it.
            return (FontWeight)obj.GetValue(FontWeightProperty);
        }
        /// <summary>
        /// The owner is ControlsHelper, so this property is separate from the framework's own
        /// FontWeight properties and does not restyle text unless a template binds to it.
        /// </summary>
        public static void SetFontWeight(DependencyObject obj, FontWeight value)
        {
            obj.SetValue(FontWeightProperty, value);
        }
        #endregion

        #region 普遍笔刷属性
        /// <summary>
        /// The default is a single transparent SolidColorBrush created when the type is
        /// initialised. Every element that leaves the property unset shares it, so an unset state
        /// brush paints nothing instead of returning null.
        /// </summary>
        public static readonly DependencyProperty NormalBrushProperty =
            DependencyProperty.RegisterAttached("NormalBrush", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        /// <summary>
        /// The value applies only to the element passed in. Children see it only if their template
        /// binds to the parent's value.
        /// </summary>
        public static void SetNormalBrush(DependencyObject element, Brush value)
        {
            element.SetValue(NormalBrushProperty, value);
        }
        public static Brush GetNormalBrush(DependencyObject element)
        {
            // Returns the shared transparent default when unset. The result is null only if null
            // was set explicitly.
            return (Brush)element.GetValue(NormalBrushProperty);
        }

        /// <summary>
        /// Like NormalBrush, this defaults to the shared transparent brush, so anything bound to it
        /// draws nothing until the element supplies a brush.
        /// </summary>
        public static readonly DependencyProperty PressedBrushProperty =
            DependencyProperty.RegisterAttached("PressedBrush", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public static void SetPressedBrush(DependencyObject element, Brush value)
        {
            // A new brush replaces the local value only on this element. Other elements keep the
            // default or their own value.
            element.SetValue(PressedBrushProperty, value);
        }
        public static Brush GetPressedBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(PressedBrushProperty);
        }

        /// <summary>
        /// This is a separate transparent default instance, so changing HoverBrush on one element
        /// does not affect the other state brushes.
        /// </summary>
        public static readonly DependencyProperty HoverBrushProperty =
            DependencyProperty.RegisterAttached("HoverBrush", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public static void SetHoverBrush(DependencyObject element, Brush value)
        {
            element.SetValue(HoverBrushProperty, value);
        }
        /// <summary>
        /// Unset, this returns the transparent default, not NormalBrush. Hover state does not fall
        /// back to the normal brush.
        /// </summary>
        public static Brush GetHoverBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(HoverBrushProperty);
        }

        /// <summary>
        /// Transparent by default. An element that never sets it shows no disabled background
        /// through a binding to this property.
        /// </summary>
        public static readonly DependencyProperty DisabledBrushProperty =
            DependencyProperty.RegisterAttached("DisabledBrush", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));


        public static void SetDisabledBrush(DependencyObject element, Brush value)
        {
            element.SetValue(DisabledBrushProperty, value);
        }
        /// <summary>
        /// Reads only this property, with no link to IsEnabled. Whether the brush is used depends
        /// on the template that binds to it.
        /// </summary>
        public static Brush GetDisabledBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(DisabledBrushProperty);
        }

        /// <summary>
        /// This is the last of the five state brushes, and all of them share the same transparent
        /// default behaviour.
        /// </summary>
        public static readonly DependencyProperty CheckedBrushProperty =
            DependencyProperty.RegisterAttached("CheckedBrush", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
        public static void SetCheckedBrush(DependencyObject element, Brush value)
        {
            element.SetValue(CheckedBrushProperty, value);
        }
        /// <summary>
        /// Returns the transparent default when the element has no CheckedBrush of its own.
        /// </summary>
        public static Brush GetCheckedBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(CheckedBrushProperty);
        }

        #endregion

        #region 命令的文本brush属性
        /// <summary>
        /// 标识 ContentBrush1 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ContentBrush1Property =
            DependencyProperty.RegisterAttached("ContentBrush1", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(null));

        /// <summary>
        /// 设置 ContentBrush1 附加属性值。
        /// </summary>
        public static void SetContentBrush1(DependencyObject element, Brush value)
        {
            // Setting null is allowed and reads back as null, which is the same as the unset
            // default.
            element.SetValue(ContentBrush1Property, value);
        }
        /// <summary>
        /// Unlike the state brushes above, the default here is null. An unset ContentBrush1
        /// therefore reads as null, and a Fill or Foreground bound to it paints nothing.
        /// </summary>
        public static Brush GetContentBrush1(DependencyObject element)
        {
            return (Brush)element.GetValue(ContentBrush1Property);
        }


        /// <summary>
        /// 标识 ContentBrush2 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ContentBrush2Property =
            DependencyProperty.RegisterAttached("ContentBrush2", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(null));
        /// <summary>
        /// 设置 ContentBrush2 附加属性值。
        /// </summary>
        public static void SetContentBrush2(DependencyObject element, Brush value)
        {
            // This value is stored independently of ContentBrush1 and ContentBrush3.
            element.SetValue(ContentBrush2Property, value);
        }
        public static Brush GetContentBrush2(DependencyObject element)
        {
            // Returns null when unset, because the registration gives no brush default.
            return (Brush)element.GetValue(ContentBrush2Property);
        }

        /// <summary>
        /// This is a third independent content brush, also null by default, registered through the
        /// callback overload of PropertyMetadata.
        /// </summary>
        public static readonly DependencyProperty ContentBrush3Property =
            DependencyProperty.RegisterAttached("ContentBrush3", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(null));

        public static void SetContentBrush3(DependencyObject element, Brush value)
        {
            // Only this element's value changes. Other elements keep their own content brushes.
            element.SetValue(ContentBrush3Property, value);
        }

        public static Brush GetContentBrush3(DependencyObject element)
        {
            return (Brush)element.GetValue(ContentBrush3Property);
        }



        /// <summary>
        /// 标识 ForegroundBrushProperty 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ForegroundBrushProperty =
            DependencyProperty.RegisterAttached("ForegroundBrush", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata((object)null));

        /// <summary>
        /// 设置 ForegroundBrush 附加属性值。
        /// </summary>
        public static void SetForegroundBrush(DependencyObject element, Brush value)
        {
            // The registration uses (object)null to pick the PropertyMetadata overload that takes
            // a default value. It ends with the same null default that the plain null
            // registrations get from the Brush type.
            element.SetValue(ForegroundBrushProperty, value);
        }
        public static Brush GetForegroundBrush(DependencyObject element)
        {
            // Returns null when unset, so the brush does not fall back to the element's own
            // Foreground.
            return (Brush)element.GetValue(ForegroundBrushProperty);
        }
        #endregion

        #region 尺寸属性

        /// <summary>
        /// 用于定义图标，文字的大小属性
        /// </summary>
        public static readonly DependencyProperty ContentSizeProperty =
            DependencyProperty.RegisterAttached("ContentSize", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));

        /// <summary>
        /// 设置 ContentSize 附加属性值。
        /// </summary>
        public static void SetContentSize(DependencyObject element, double value)
        {
            // No coercion or validation is registered, so negative, zero and NaN sizes are stored
            // exactly as given.
            element.SetValue(ContentSizeProperty, value);
        }
        /// <summary>
        /// Returns 0.0 when unset. The default is written as the double literal 0.0 because a
        /// default must match the registered double type exactly.
        /// </summary>
        public static double GetContentSize(DependencyObject element)
        {
            return (double)element.GetValue(ContentSizeProperty);
        }

        /// <summary>
        /// 标识 ContentWidthProperty 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.RegisterAttached("ContentWidth", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));

        /// <summary>
        /// 设置 ContentWidth 附加属性值。
        /// </summary>
        public static void SetContentWidth(DependencyObject element, double value)
        {
            // This width is stored on its own and is not linked to the element's Width or
            // ActualWidth.
            element.SetValue(ContentWidthProperty, value);
        }
        public static double GetContentWidth(DependencyObject element)
        {
            // Returns 0.0 when unset. A template bound to it gets a zero width unless the element
            // sets one.
            return (double)element.GetValue(ContentWidthProperty);
        }

        /// <summary>
        /// 标识 ContentHeight依赖属性。
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.RegisterAttached("ContentHeight", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));
        /// <summary>
        /// 设置 ContentHeight 附加属性值。
        /// </summary>
        public static void SetContentHeight(DependencyObject element, double value)
        {
            // As with ContentWidth, any double is accepted without checking.
            element.SetValue(ContentHeightProperty, value);
        }
        public static double GetContentHeight(DependencyObject element)
        {
            // Returns 0.0 when unset, independent of ContentWidth and ContentSize.
            return (double)element.GetValue(ContentHeightProperty);
        }

        /// <summary>
        /// The horizontal radius is stored separately from RadiusY, Radius and ClipCornerRadius.
        /// Each has its own 0.0 default.
        /// </summary>
        public static readonly DependencyProperty RadiusXProperty =
            DependencyProperty.RegisterAttached("RadiusX", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));

        public static void SetRadiusX(DependencyObject element, double value)
        {
            // Setting RadiusX leaves RadiusY untouched, so the two must be set separately to get
            // equal radii.
            element.SetValue(RadiusXProperty, value);
        }
        public static double GetRadiusX(DependencyObject element)
        {
            return (double)element.GetValue(RadiusXProperty);
        }

        /// <summary>
        /// The vertical counterpart to RadiusX, with the same 0.0 default.
        /// </summary>
        public static readonly DependencyProperty RadiusYProperty =
            DependencyProperty.RegisterAttached("RadiusY", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));
        public static void SetRadiusY(DependencyObject element, double value)
        {
            element.SetValue(RadiusYProperty, value);
        }
        public static double GetRadiusY(DependencyObject element)
        {
            // Returns 0.0 when unset.
            return (double)element.GetValue(RadiusYProperty);
        }
        #endregion

        #region Image
        /// <summary>
        /// 标识 <see cref="ImageProperty"/> 附加属性。
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.RegisterAttached("Image", typeof(ImageSource), typeof(ControlsHelper), new PropertyMetadata(null));

        /// <summary>
        /// 获取 Image 附加属性值。
        /// </summary>
        public static ImageSource GetImage(DependencyObject obj)
        {
            // Returns null when no image was attached.
            return (ImageSource)obj.GetValue(ImageProperty);
        }
        public static void SetImage(DependencyObject obj, ImageSource value)
        {
            // Stores the image source object on this element. Nothing is loaded or decoded here.
            obj.SetValue(ImageProperty, value);
        }


        /// <summary>
        /// 标识 Image2Property 依赖属性。
        /// </summary>
        public static readonly DependencyProperty Image2Property =
            DependencyProperty.RegisterAttached("Image2", typeof(ImageSource), typeof(ControlsHelper), new PropertyMetadata(null));
        /// <summary>
        /// 设置 Image2 附加属性值。
        /// </summary>
        public static void SetImage2(DependencyObject element, ImageSource value)
        {
            // Image2 is held separately from Image, Image3 and Image4. Each defaults to null.
            element.SetValue(Image2Property, value);
        }
        public static ImageSource GetImage2(DependencyObject element)
        {
            // Returns null when unset.
            return (ImageSource)element.GetValue(Image2Property);
        }

        /// <summary>
        /// A further independent image slot, null by default.
        /// </summary>
        public static readonly DependencyProperty Image3Property =
            DependencyProperty.RegisterAttached("Image3", typeof(ImageSource), typeof(ControlsHelper), new PropertyMetadata(null));
        public static void SetImage3(DependencyObject element, ImageSource value)
        {
            element.SetValue(Image3Property, value);
        }
        public static ImageSource GetImage3(DependencyObject element)
        {
            // Returns null when unset.
            return (ImageSource)element.GetValue(Image3Property);
        }


        /// <summary>
        /// The fourth independent image slot, null by default like the other three.
        /// </summary>
        public static readonly DependencyProperty Image4Property =
            DependencyProperty.RegisterAttached("Image4", typeof(ImageSource), typeof(ControlsHelper), new PropertyMetadata(null));
        public static void SetImage4(DependencyObject element, ImageSource value)
        {
            element.SetValue(Image4Property, value);
        }
        public static ImageSource GetImage4(DependencyObject element)
        {
            // Returns null when unset.
            return (ImageSource)element.GetValue(Image4Property);
        }
        #endregion

        #region Orientation
        /// <summary>
        /// 标识 <see cref="OrientationProperty"/> 依赖属性。
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.RegisterAttached("Orientation", typeof(Orientation), typeof(ControlsHelper), new PropertyMetadata(Orientation.Horizontal));

        /// <summary>
        /// 获取 Orientation 附加属性值。
        /// </summary>
        public static Orientation GetOrientation(DependencyObject obj)
        {
            // Returns Orientation.Horizontal when unset. The enum is stored boxed and unboxed by
            // this cast.
            return (Orientation)obj.GetValue(OrientationProperty);
        }
        public static void SetOrientation(DependencyObject obj, Orientation value)
        {
            // This value does not change any panel's layout on its own; it takes effect only
            // through a binding in a template.
            obj.SetValue(OrientationProperty, value);
        }
        #endregion

        #region Distance
        /// <summary>
        /// The default new Thickness() has all four sides at 0.
        /// </summary>
        public static readonly DependencyProperty DistanceProperty =
            DependencyProperty.RegisterAttached("Distance", typeof(Thickness), typeof(ControlsHelper), new PropertyMetadata(new Thickness()));

        public static void SetDistance(DependencyObject element, Thickness value)
        {
            // Thickness is a struct, so the stored value is a boxed copy and later changes to the
            // caller's variable do not affect it.
            element.SetValue(DistanceProperty, value);
        }
        public static Thickness GetDistance(DependencyObject element)
        {
            // Returns a zero Thickness when unset.
            return (Thickness)element.GetValue(DistanceProperty);
        }
        #endregion

        #region Space
        /// <summary>
        /// This is separate from Distance, with the same all-zero Thickness default.
        /// </summary>
        public static readonly DependencyProperty SpaceProperty =
            DependencyProperty.RegisterAttached("Space", typeof(Thickness), typeof(ControlsHelper), new PropertyMetadata(new Thickness()));

        public static void SetSpace(DependencyObject element, Thickness value)
        {
            // Stores a boxed copy of the Thickness, as Distance does.
            element.SetValue(SpaceProperty, value);
        }
        public static Thickness GetSpace(DependencyObject element)
        {
            // Returns a zero Thickness when unset.
            return (Thickness)element.GetValue(SpaceProperty);
        }
        #endregion

        #region 弧度
        /// <summary>
        /// 用于相关的控件圆角属性
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.RegisterAttached("Radius", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));

        /// <summary>
        /// 设置 Radius 附加属性值。
        /// </summary>
        public static void SetRadius(DependencyObject element, double value)
        {
            // No validation is registered, so negative radii are stored as given.
            element.SetValue(RadiusProperty, value);
        }
        public static double GetRadius(DependencyObject element)
        {
            // Returns 0.0 when unset. This value is unrelated to CornerRadius and
            // ClipCornerRadius.
            return (double)element.GetValue(RadiusProperty);
        }


        /// <summary>
        /// CornerRadius
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(ControlsHelper), new PropertyMetadata(new CornerRadius()));
        /// <summary>
        /// 获取 CornerRadius 附加属性值。
        /// </summary>
        public static CornerRadius GetCornerRadius(DependencyObject obj)
        {
            // Returns new CornerRadius() when unset, which gives all four corners a radius of 0.
            return (CornerRadius)obj.GetValue(CornerRadiusProperty);
        }
        public static void SetCornerRadius(DependencyObject obj, CornerRadius value)
        {
            // Setting CornerRadius does not clip the element. Only ClipCornerRadius installs a
            // clip.
            obj.SetValue(CornerRadiusProperty, value);
        }


        /// <summary>
        /// ClipCornerRadiusProperty 用于为 <see cref="UIElement.Clip"/> 属性提供圆角。需使用到 RectangleGeometry (矩形变形)。
        /// </summary>
        public static readonly DependencyProperty ClipCornerRadiusProperty =
            DependencyProperty.RegisterAttached("ClipCornerRadius", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0, ClipCornerRadiusPropertyChangedCallback));


        /// <summary>
        /// This setter takes UIElement rather than DependencyObject, because the change callback
        /// casts the target to UIElement to reach its Clip.
        /// </summary>
        public static void SetClipCornerRadius(UIElement element, double value)
        {
            element.SetValue(ClipCornerRadiusProperty, value);
        }
        /// <summary>
        /// Returns 0.0 when unset. In that case the callback has not run and no clip has been
        /// installed.
        /// </summary>
        public static double GetClipCornerRadius(UIElement element)
        {
            return (double)element.GetValue(ClipCornerRadiusProperty);
        }

        /// <summary>
        /// Runs only when the value actually changes. Assigning the 0.0 default to an element that
        /// has never been set does nothing.
        /// </summary>
        private static void ClipCornerRadiusPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting the value on a non-UIElement through SetValue fails at this cast with
            // InvalidCastException.
            var element = (UIElement)d;
            var radius = (double)e.NewValue;

            // An existing RectangleGeometry clip is reused, so repeated changes update one
            // geometry instead of piling up new ones.
            var rg = element.Clip as RectangleGeometry;
            // Any other kind of clip is rejected with InvalidOperationException, so
            // ClipCornerRadius cannot be combined with a clip of another geometry type.
            if (element.Clip != null && rg == null)
            {
                throw new InvalidOperationException(typeof(ControlsHelper).FullName + "." + ClipCornerRadiusProperty.Name + " 属性需要使用到 "
                    + element.GetType().FullName + "." + UIElement.ClipProperty.Name + " 属性，请不要在设置此属性的同时设置它。");
            }
            // The first change creates the geometry. Later changes reuse the geometry already
            // assigned to Clip.
            rg = rg ?? new RectangleGeometry();
            // Both radii get the same value, so a radius of 8 rounds every corner of the clip by 8
            // on each axis.
            rg.RadiusX = rg.RadiusY = radius;
            element.Clip = rg;

            // RectangleGeometry 不存在 ActualWidth与ActualHeight属性，使用多绑定为 Rect 赋值
            var multiBinding = BindingOperations.GetMultiBinding(rg, RectangleGeometry.RectProperty);
            // GetMultiBinding returns null only the first time. After that the binding already
            // exists and is not added again on later radius changes.
            if (multiBinding == null)
            {
                // SizeToClipRectConverter turns the two bound sizes into the Rect value for the
                // clip geometry.
                multiBinding = new MultiBinding { Converter = new SizeToClipRectConverter() };

                // The binding reads FrameworkElement.ActualWidth by name, with element as the
                // source, and is OneWay because the size flows only into the geometry.
                multiBinding.Bindings.Add(new Binding(FrameworkElement.ActualWidthProperty.Name) { Source = element, Mode = BindingMode.OneWay });
                multiBinding.Bindings.Add(new Binding(FrameworkElement.ActualHeightProperty.Name) { Source = element, Mode = BindingMode.OneWay });

                // After this, every layout change in width or height recalculates the clip Rect,
                // so the rounded clip follows resizes.
                BindingOperations.SetBinding(rg, RectangleGeometry.RectProperty, multiBinding);
            }
        }
        #endregion

        #region 控件透明度属性

        /// <summary>
        /// 定义用于控件内容的透明度
        /// </summary>
        public static readonly DependencyProperty ControlOpacityProperty =
            DependencyProperty.RegisterAttached("ControlOpacity", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));

        /// <summary>
        /// 设置 ControlOpacity 附加属性值。
        /// </summary>
        public static void SetControlOpacity(DependencyObject element, double value)
        {
            // No coercion is registered, so values outside 0 to 1 are stored exactly as given.
            element.SetValue(ControlOpacityProperty, value);
        }
        public static double GetControlOpacity(DependencyObject element)
        {
            // Returns 0.0 when unset. An Opacity bound to it would make the content fully
            // transparent.
            return (double)element.GetValue(ControlOpacityProperty);
        }

        /// <summary>
        /// 标识 ControlOpacity1Property 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ControlOpacity1Property =
            DependencyProperty.RegisterAttached("ControlOpacity1", typeof(double), typeof(ControlsHelper), new PropertyMetadata(0.0));

        /// <summary>
        /// 设置 ControlOpacity1 附加属性值。
        /// </summary>
        public static void SetControlOpacity1(DependencyObject element, double value)
        {
            // This is a separate second opacity value with the same 0.0 default and no range
            // check.
            element.SetValue(ControlOpacity1Property, value);
        }
        public static double GetControlOpacity1(DependencyObject element)
        {
            // Returns 0.0 when unset.
            return (double)element.GetValue(ControlOpacity1Property);
        }
        #endregion

        #region 控件路径属性



        /// <summary>
        /// 标识 <see cref="GeometryProperty"/> 依赖属性。
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.RegisterAttached("Geometry", typeof(Geometry), typeof(ControlsHelper), new PropertyMetadata(null));

        /// <summary>
        /// 设置 Geometry 附加属性值。
        /// </summary>
        public static void SetGeometry(DependencyObject element, Geometry value)
        {
            // Stores the geometry object itself on this element.
            element.SetValue(GeometryProperty, value);
        }
        public static Geometry GetGeometry(DependencyObject element)
        {
            // Returns null when unset, so a Path whose Data is bound to it draws nothing.
            return (Geometry)element.GetValue(GeometryProperty);
        }


        /// <summary>
        /// 标识 Geometry2Property 依赖属性。
        /// </summary>
        public static readonly DependencyProperty Geometry2Property =
            DependencyProperty.RegisterAttached("Geometry2", typeof(Geometry), typeof(ControlsHelper), new PropertyMetadata(null));

        /// <summary>
        /// 设置 Geometry2 附加属性值。
        /// </summary>
        public static void SetGeometry2(DependencyObject element, Geometry value)
        {
            // Independent of Geometry, also defaulting to null.
            element.SetValue(Geometry2Property, value);
        }
        public static Geometry GetGeometry2(DependencyObject element)
        {
            // Returns null when unset.
            return (Geometry)element.GetValue(Geometry2Property);
        }
        #endregion

        #region 滚动条显示属性

        /// <summary>
        /// The default ScrollBarVisibility.Disabled means a ScrollViewer bound to it does not
        /// scroll horizontally unless the element sets another value.
        /// </summary>
        public static readonly DependencyProperty HorBarVisibilityProperty =
            DependencyProperty.RegisterAttached("HorBarVisibility", typeof(ScrollBarVisibility), typeof(ControlsHelper), new PropertyMetadata(ScrollBarVisibility.Disabled));

        public static void SetHorBarVisibility(DependencyObject element, ScrollBarVisibility value)
        {
            // This value takes effect only through a template that binds a ScrollViewer to it.
            element.SetValue(HorBarVisibilityProperty, value);
        }
        public static ScrollBarVisibility GetHorBarVisibility(DependencyObject element)
        {
            // Returns Disabled when unset.
            return (ScrollBarVisibility)element.GetValue(HorBarVisibilityProperty);
        }


        /// <summary>
        /// The vertical counterpart, also Disabled by default. It is set independently of
        /// HorBarVisibility.
        /// </summary>
        public static readonly DependencyProperty VerBarVisibilityProperty =
            DependencyProperty.RegisterAttached("VerBarVisibility", typeof(ScrollBarVisibility), typeof(ControlsHelper), new PropertyMetadata(ScrollBarVisibility.Disabled));

        public static void SetVerBarVisibility(DependencyObject element, ScrollBarVisibility value)
        {
            // Only this element's value changes. The horizontal setting is left as it is.
            element.SetValue(VerBarVisibilityProperty, value);
        }
        public static ScrollBarVisibility GetVerBarVisibility(DependencyObject element)
        {
            // Returns Disabled when unset.
            return (ScrollBarVisibility)element.GetValue(VerBarVisibilityProperty);
        }
        #endregion

        #region Visibility 属性

        /// <summary>
        /// 标识 ContentVisibility 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ContentVisibilityProperty =
            DependencyProperty.RegisterAttached("ContentVisibility", typeof(Visibility), typeof(ControlsHelper), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// 设置 ContentVisibility 附加属性值。
        /// </summary>
        public static void SetContentVisibility(DependencyObject element, Visibility value)
        {
            // Collapsed and Hidden are stored as given. The element's own Visibility is not
            // affected.
            element.SetValue(ContentVisibilityProperty, value);
        }
        public static Visibility GetContentVisibility(DependencyObject element)
        {
            // Returns Visibility.Visible when unset, so content bound to it shows by default.
            return (Visibility)element.GetValue(ContentVisibilityProperty);
        }
        #endregion

    }
}
