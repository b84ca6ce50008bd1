using SOLLEVO.InfoCollection.Cache;
using System.Windows;

namespace SOLLEVO.InfoCollection.Extensions
{
    public static class EventAttachExtension
    {
        /// <summary>
        /// Lets XAML attach an InfoCollection to any element. The default is null, and changes
        /// trigger no callback.
        /// </summary>
        public static readonly DependencyProperty InfoCollectionProperty =
            DependencyProperty.RegisterAttached("InfoCollection", typeof(Cache.InfoCollection), typeof(EventAttachExtension), new PropertyMetadata(null));

        public static Cache.InfoCollection GetInfoCollection(DependencyObject obj)
        {
            return (Cache.InfoCollection)obj.GetValue(InfoCollectionProperty);
        }

        public static void SetInfoCollection(DependencyObject obj, Cache.InfoCollection value)
        {
            obj.SetValue(InfoCollectionProperty, value);
        }

    }
}
