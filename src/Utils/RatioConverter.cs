/*
 * Converts between a ratio written as "a:b" and its double value a/b. ToRatio always writes a
 * divisor of 1, so 0.8 becomes "0.8:1". The parse methods accept that form, any other ratio with
 * one colon, or a bare number with no colon. TryParseRatio and ParseRatio apply the same checks in
 * the same order, one returning false and the other throwing FormatException.
 */
using System;
using System.Linq;

namespace IxdaVel.TeltaTor.Utils
{
    /// <summary>
    /// 比例转换
    /// </summary>
    public static class RatioConverter
    {
        private static readonly char RatioSymbol = ':';

        /// <summary>
        /// double类型的值转换为比例
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToRatio(double value)
        {
            return string.Format("{0}{1}1", value, RatioSymbol);
        }

        /// <summary>
        /// int类型的值转换为比例
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToRatio(int value)
        {
            return string.Format("{0}{1}1", value, RatioSymbol);
        }

        /// <summary>
        /// 将比例解析成double
        /// 比例的表示方式为" a:1 "，a:1
        /// </summary>
        public static bool TryParseRatio(string ratio, out double value)
        {
            // 结果使用NaN表示
            value = double.NaN;

            // ratio must not be null, since Count throws on a null source; more than one colon, as
            // in "1:2:3", is rejected at once.
            int divideCount = ratio.Count(r => r == RatioSymbol);
            if (divideCount > 1)
            {
                return false;
            }

            // 比例开头为冒号，或末尾为冒号，则格式不正确
            var index = ratio.IndexOf(RatioSymbol);
            // With no colon index is -1, so this test then catches only an empty string; for "3:"
            // index equals Length - 1, and for ":3" index is 0.
            if (index == 0 || index >= ratio.Length - 1)
            {
                return false;
            }

            // In this branch a failed TryParse sets value to 0, so value is NaN only on the other
            // false returns.
            if (index < 0)
            {
                // 没有冒号时，直接按double格式转换
                if (!double.TryParse(ratio, out value))
                {
                    return false;
                }
            }
            else
            {
                // 使用冒号分割
                var str1 = ratio.Substring(0, index);
                var str2 = ratio.Substring(index + 1);

                if (!double.TryParse(str1, out var value1) || !double.TryParse(str2, out var value2))
                {
                    return false;
                }

                // double.TryParse accepts "NaN", so NaN halves are checked explicitly, and a zero
                // divisor is rejected before dividing.
                if (value2 == 0 || double.IsNaN(value1) || double.IsNaN(value2))
                {
                    return false;

                }
                // "3:2" gives 1.5, and "0.8:1" gives 0.8, reversing ToRatio.
                value = value1 / value2;
            }

            // 没有除数为0,主要为了提高容错性
            return true;
        }

        /// <summary>
        /// 将比例解析成double
        /// 比例的示方式为" a:1 "，a:1
        /// </summary>
        public static double ParseRatio(string ratio)
        {
            // Same precondition as TryParseRatio: a null ratio makes Count throw
            // ArgumentNullException instead of FormatException.
            int divideCount = ratio.Count(r => r == RatioSymbol);
            if(divideCount > 1)
            {
                throw new FormatException("比例字符串的格式不正确");
            }

            // 比例开头为冒号，或末尾为冒号，则格式不正确
            var index = ratio.IndexOf(RatioSymbol);
            if(index == 0 || index >= ratio.Length - 1)
            {
                throw new FormatException("比例字符串的格式不正确");
            }

            if(index < 0)
            {
                // 没有冒号时，直接按double格式转换
                if(!double.TryParse(ratio, out double value))
                {
                    throw new FormatException("比例字符串的格式不正确");
                }

                return value;
            }
            else
            {
                // 使用冒号分割
                var str1 = ratio.Substring(0, index);
                var str2 = ratio.Substring(index + 1);

                if(!double.TryParse(str1, out var value1) || !double.TryParse(str2, out var value2))
                {
                    throw new FormatException("比例字符串的格式不正确");
                }

                if(value2 == 0 || double.IsNaN(value1) || double.IsNaN(value2))
                {
                    throw new FormatException("比例字符串的格式不正确");
                }

                // 没有除数为0 主要为了提高容错性
                return value1 / value2;
            }
        }


    }
}
