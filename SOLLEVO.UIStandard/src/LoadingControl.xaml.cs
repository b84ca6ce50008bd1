using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SOLLEVO.UIStandard
{
    /// <summary>
    /// 一个展示加载等待的控件
    /// </summary>
    public partial class LoadingControl : Grid
    {
        #region Members

        /// <summary>
        /// 透明度动画
        /// </summary>
        private Storyboard _loadingStoryboard;

        /// <summary>
        /// 时间定时器
        /// </summary>
        private Timer _storyboardTimer;

        #endregion Members

        #region FilePath Property
        /// <summary>
        /// FilePathProperty
        /// </summary>
        public static readonly DependencyProperty FilePathProperty =
            DependencyProperty.Register("FilePath", typeof(string), typeof(LoadingControl), new PropertyMetadata("pack://application:,,,/SOLLEVO.UIStandard;component/Resources/loading"));

        /// <summary>
        /// 需要加载器图片的路径，默认值是 产品选择器的加载器
        /// </summary>
        public string FilePath
        {
            get
            {
                return (string)GetValue(FilePathProperty);
            }
            set
            {
                SetValue(FilePathProperty, value);
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// default constructor
        /// </summary>
        public LoadingControl()
        {
            this.InitializeComponent();
            this.LoadPictures();
            // Each time the control becomes visible, a one-shot timer fires immediately and then
            // re-arms itself. Hiding the control stops further firings, so the loop runs only
            // while the control is visible.
            IsVisibleChanged += delegate (object sender, DependencyPropertyChangedEventArgs e)
            {
                if ((bool)e.NewValue)
                {
                    // One timer serves every show.
                    _storyboardTimer ??= new Timer(StoryboardTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
                    _storyboardTimer.Change(TimeSpan.FromMilliseconds(0), Timeout.InfiniteTimeSpan);
                }
                else
                    _storyboardTimer?.Change(-1, -1);
            };
        }

        /// <summary>
        /// 定时器的回调
        /// </summary>
        /// <param name="state">参数</param>
        private void StoryboardTimerCallback(object state)
        {
            // The timer callback runs on a thread-pool thread, so Begin must be marshalled to the
            // UI thread. Invoke blocks until the storyboard has started.
            var isVisible = false;
            Dispatcher?.Invoke(new Action(() => { _loadingStoryboard.Begin(); isVisible = IsVisible; }));
            // The next start is scheduled only after this one has run, so starts never overlap,
            // and only while the control is still visible, so a hide during this run ends the loop.
            // The last frame's key time is at 29 * 38 = 1102 ms, so the final frame shows for
            // about 98 ms before the 1200 ms restart.
            if (isVisible)
            {
                _storyboardTimer?.Change(TimeSpan.FromMilliseconds(1200), Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// 设置显示动画的图片数据
        /// </summary>
        public void LoadPictures()
        {
            _loadingStoryboard = new Storyboard();
            // Thirty frames are used, with file names numbered from Loading2_1_00000.png to
            // Loading2_1_00029.png under FilePath.
            for (int i = 0; i < 30; i++)
            {
                var objectAnimationUsingKeyFrames = new ObjectAnimationUsingKeyFrames();

                var imageBrush = new ImageBrush();
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri($"{FilePath}/Loading2_1_{i:00000}.png", UriKind.RelativeOrAbsolute);
                // Each frame is decoded at a width of 80 pixels to limit memory for the 30
                // bitmaps. Height scales to keep the image's aspect ratio.
                bitmapImage.DecodePixelWidth = 80;
                bitmapImage.EndInit();
                imageBrush.ImageSource = bitmapImage;

                // 设置静态图片显示时间
                var discreteObjectKeyFrame = new DiscreteObjectKeyFrame();
                // Frames are 38 ms apart. For example, frame 10 appears at 380 ms.
                discreteObjectKeyFrame.KeyTime = KeyTime.FromTimeSpan((TimeSpan.FromMilliseconds(i * 38)));
                discreteObjectKeyFrame.Value = imageBrush;
                objectAnimationUsingKeyFrames.KeyFrames.Add(discreteObjectKeyFrame);

                // Every frame animation targets Fill on the same Rectangle, so the storyboard
                // swaps that rectangle's brush frame by frame.
                Storyboard.SetTargetProperty(objectAnimationUsingKeyFrames, new PropertyPath("(Rectangle.Fill)"));
                Storyboard.SetTarget(objectAnimationUsingKeyFrames, RectDis);

                _loadingStoryboard.Children.Add(objectAnimationUsingKeyFrames);
            }
        }
        #endregion
    }
}
