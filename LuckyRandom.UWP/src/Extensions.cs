using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.UI.Core;
using OpenCvSharp;

namespace LuckyRandom.UWP
{
    public static class Extensions
    {
        /// <summary>
        /// 在 UI 线程上执行异步方法，并等到它完成，取得它的结果
        /// </summary>
        public static Task<T> RunTaskAsync<T>(this CoreDispatcher dispatcher, Func<Task<T>> func, CoreDispatcherPriority priority = CoreDispatcherPriority.Normal)
        {
            var completion = new TaskCompletionSource<T>();
            // RunAsync finishes when the lambda reaches its first await, not when func does, so
            // the TaskCompletionSource carries the real result.
            _ = dispatcher.RunAsync(priority, async () =>
            {
                try
                {
                    completion.SetResult(await func());
                }
                catch (Exception e)
                {
                    // The dispatched lambda is async void, so an exception has to be handed to the
                    // task here or the caller never sees it.
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }

        /// <summary>
        /// 把图像的像素复制到 BGRA 四通道的 Mat
        /// </summary>
        public static Mat SoftwareBitmap2Mat(this SoftwareBitmap softwareBitmap)
        {
            // A Bgra8 source is copied rather than used directly, so the using block disposes only
            // the copy and never the caller's bitmap.
            using (var bgra = softwareBitmap.BitmapPixelFormat == BitmapPixelFormat.Bgra8 ? SoftwareBitmap.Copy(softwareBitmap) : SoftwareBitmap.Convert(softwareBitmap, BitmapPixelFormat.Bgra8))
            {
                // Four bytes per pixel: 640x480 gives 4 * 640 * 480 = 1,228,800 bytes.
                var pixels = new byte[4 * bgra.PixelWidth * bgra.PixelHeight];
                bgra.CopyToBuffer(pixels.AsBuffer());
                // Clone returns a Mat with its own copy of the pixels, independent of the local
                // array.
                return Mat.FromPixelData(bgra.PixelHeight, bgra.PixelWidth, MatType.CV_8UC4, pixels).Clone();
            }
        }
    }
}
