using System;
using System.Drawing;
using QRCoder;

namespace Sytazo.QrCode
{
    /// <summary>
    /// 二维码数据生成（由 QRCoder 完成）
    /// </summary>
    public class QrCodeGenerator : IDisposable
    {
        /// <summary>
        /// The error correction levels restore roughly 7, 15, 25 and 30 percent of damaged modules.
        /// </summary>
        public enum ECCLevel
        {
            L,
            M,
            Q,
            H
        }

        private readonly QRCodeGenerator _generator = new QRCodeGenerator();

        public QrCodeData CreateQrCode(string text, ECCLevel eccLevel)
        {
            // The cast keeps the level only while these members stay in QRCoder's order L, M, Q,
            // H.
            return new QrCodeData(_generator.CreateQrCode(text, (QRCodeGenerator.ECCLevel)eccLevel));
        }

        public void Dispose()
        {
            _generator.Dispose();
        }
    }

    /// <summary>
    /// 二维码的模块矩阵
    /// </summary>
    public class QrCodeData : IDisposable
    {
        internal QrCodeData(QRCodeData data)
        {
            Data = data;
        }

        internal QRCodeData Data { get; }

        public void Dispose()
        {
            Data.Dispose();
        }
    }

    /// <summary>
    /// 把二维码画成位图
    /// </summary>
    public class QrCode : IDisposable
    {
        private readonly QRCode _code;

        public QrCode(QrCodeData data)
        {
            _code = new QRCode(data.Data);
        }

        /// <param name="pixelsPerModule">每个模块的像素数</param>
        public Bitmap GetGraphic(int pixelsPerModule, Color darkColor, Color lightColor)
        {
            // The last argument draws the quiet zone, the light margin around the symbol; the
            // caller disposes the returned Bitmap.
            return _code.GetGraphic(pixelsPerModule, darkColor, lightColor, true);
        }

        public void Dispose()
        {
            _code.Dispose();
        }
    }
}
