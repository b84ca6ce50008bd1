using System;

namespace Sytazo.Mathematics
{
    /// <summary>
    /// 浮点数的近似比较
    /// </summary>
    public static class Nearly
    {
        private const double Epsilon = 1e-6;

        public static bool Equals(double a, double b)
        {
            // Relative above magnitude 1, absolute below: 1000 equals 1000.0009, but 0 does not
            // equal 2e-6.
            return Math.Abs(a - b) <= Epsilon * Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
        }
    }
}
