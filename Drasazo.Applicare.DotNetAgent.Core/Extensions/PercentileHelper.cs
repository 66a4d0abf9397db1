/*
 * Computes percentiles of a double array, an array slice or a list. Each input is copied and
 * sorted, then interpolated between the two nearest ranks, with ranks placed at p·(n+1)/100.
 * Quantiles must lie in (0, 100], an empty input gives NaN, and one value is returned as is. The
 * class also holds base-N string encode and decode helpers driven by a caller-supplied symbol
 * string.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Drasazo.Applicare.DotNetAgent.Core.Extensions
{
    [Serializable]
    public class PercentileHelper
    {
        private double quantile;

        public PercentileHelper()
        {
            setQuantile(50d);
        }

        public PercentileHelper(double p)
        {
            setQuantile(p);
        }

        /// <summary>
        /// Accepts start and end between 0 and Length with end not before start, so an empty range
        /// at Length passes.
        /// </summary>
        private void test(double[] values, int start, int end)
        {
            if (start < 0 || start > values.Length || end < start || end > values.Length)
            {
                throw new ArgumentException("This is not a valid subrange");
            }
        }

        public double evaluate(double[] values, double p)
        {
            test(values, 0, 0);
            return evaluate(values, 0, values.Length, p);
        }

        public double evaluate(double[] values, int start, int length)
        {
            return evaluate(values, start, length, quantile);
        }

        public double evaluate(double[] values, int begin, int length, double p)
        {
            test(values, begin, begin + length);
            // 0 is rejected and 100 accepted, so the valid range is (0, 100].
            if (p > 100d || p <= 0d)
            {
                throw new ArgumentException("invalid quantile value: " + p);
            }
            if (length == 0)
            {
                return double.NaN;
            }
            if (length == 1)
            {
                return values[begin];
            }
            // Sorting works on a copy, so the caller's array keeps its order.
            double[] sorted = new double[length];
            Array.Copy(values, begin, sorted, 0, length);
            Array.Sort(sorted);
            return evaluateSorted(sorted, p);
        }

        /// <summary>
        /// Example: sorted {1,2,3,4} with p 50 gives pos 2.5, lower = sorted[1] = 2 and upper =
        /// sorted[2] = 3, so the result is 2.5.
        /// </summary>
        private double evaluateSorted(double[] sorted, double p)
        {
            double n = sorted.Length;
            double pos = p * (n + 1d) / 100d;
            double fpos = Math.Floor(pos);
            int intPos = (int)fpos;
            double dif = pos - fpos;
            // With few values, small p falls below rank 1; for example, p 10 on four values gives
            // pos 0.5 and returns the minimum.
            if (pos < 1d)
            {
                return sorted[0];
            }
            // Ranks at or past n return the maximum; for example, p 100 on four values gives pos
            // 5.
            if (pos >= n)
            {
                return sorted[sorted.Length - 1];
            }
            double lower = sorted[intPos - 1];
            double upper = sorted[intPos];
            return lower + dif * (upper - lower);
        }

        /// <summary>
        /// Same rules as the array form but with an integer quantile; values are copied from the
        /// list before sorting.
        /// </summary>
        public double evaluate(IList<double> list, int p)
        {
            if (p > 100 || p <= 0)
            {
                throw new ArgumentException("invalid quantile value: " + p);
            }
            if (list.Count == 0)
            {
                return double.NaN;
            }
            if (list.Count == 1)
            {
                return list[0];
            }
            double[] values = new double[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                values[i] = list[i];
            }
            Array.Sort(values);
            return evaluateSorted(values, p);
        }

        public double getQuantile()
        {
            return quantile;
        }

        public void setQuantile(double p)
        {
            if (p <= 0d || p > 100d)
            {
                throw new ArgumentException("Illegal quantile value: " + p);
            }
            quantile = p;
        }

        /// <summary>
        /// Reads s as digits in base symbols.Length, most significant first; with "0123456789",
        /// "42" gives 0·10+4 = 4, then 4·10+2 = 42.
        /// </summary>
        public static long decode(string s, string symbols)
        {
            int radix = symbols.Length;
            long num = 0L;
            foreach (char c in s.ToCharArray())
            {
                num *= radix;
                num += symbols.IndexOf(c);
            }
            return num;
        }

        public static string encode(long num, string symbols)
        {
            int radix = symbols.Length;
            StringBuilder sb = new StringBuilder();
            // Emits digits least significant first and reverses them at the end; zero yields an
            // empty string.
            while (num != 0L)
            {
                sb.Append(symbols[(int)(num % radix)]);
                num /= radix;
            }
            return Reverse(sb.ToString());
        }

        public static string Reverse(string s)
        {
            char[] chars = s.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }
}
