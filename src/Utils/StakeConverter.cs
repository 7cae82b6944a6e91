/*
 * Converts between a numeric distance and stake text of the form "k+m", where k counts whole
 * blocks of 1000 and m is the remainder. ToString splits a value with integer division and modulo.
 * The parse methods require exactly one '+' with text on both sides and rebuild k * 1000 + m.
 */
using System;
using System.Linq;

namespace IxdaVel.TeltaTor.Utils
{
    /// <summary>
    /// 桩号转换
    /// </summary>
    public static class StakeConverter
    {
        /// <summary>
        /// 桩号
        /// </summary>
        private static readonly double StakeDistance = 1000;

        /// <summary>
        /// 桩号的分割符
        /// </summary>
        private static readonly char StakeDivider = '+';

        /// <summary>
        /// double类型的值转为桩号
        /// </summary>
        /// <param name="stake"></param>
        /// <returns></returns>
        public static string ToString(double? stake)
        {
            if (stake == null)
            {
                return null;
            }

            // For 1234.5 this gives prefix 1 and suffix 234.5, written "1+234.5"; the remainder is
            // not zero-padded, so 1005 becomes "1+5", which still parses back to 1005.
            var prefix = (int)(stake / StakeDistance);
            var suffix = (stake % StakeDistance);
            return string.Format("{0}+{1}", prefix, suffix);
        }

        /// <summary>
        /// 将桩号解析为double
        /// 桩号的表现形式为：" 0+001 "，0表示桩号的整数部分，1表示余数部分
        /// 不能有两个+
        /// </summary>
        public static bool TryParseStake(string stakeNumber, out double stake)
        {
            // stake remains NaN on every false return, because it is assigned only after both
            // halves have parsed.
            stake = double.NaN;
            if(string.IsNullOrWhiteSpace(stakeNumber))
            {
                return false;
            }

            int divideCount = stakeNumber.Count(c => c == StakeDivider);
            if (divideCount != 1)
            {
                // 无或不止一个+，则格式不正确
                return false;
            }

            int index = stakeNumber.IndexOf(StakeDivider);
            // After the count check index is never negative, so this rejects "+5" and "5+".
            if (index <= 0 || index >= stakeNumber.Length - 1)
            {
                // 开头为加号，或末尾为加号，则格式不正确
                return false;
            }

            var str1 = stakeNumber.Substring(0, index);
            var str2 = stakeNumber.Substring(index + 1);

            // Default double parsing allows surrounding spaces, so " 0+001 " parses as 0 * 1000 +
            // 1 = 1.
            if(!double.TryParse(str1,out double value1) || !double.TryParse(str2,out double value2))
            {
                return false;
            }

            stake = value1 * StakeDistance + value2;
            return true;
        }

        /// <summary>
        /// 将桩号解析为double
        /// 桩号的表现形式为：" 0+001 "，0表示桩号的整数部分，001表示桩号的余数部分
        /// 不能有两个+
        /// </summary>
        public static double ParseStake(string stakeNumber)
        {
            // Unlike TryParseStake there is no blank check: an empty string fails the count test
            // with FormatException, while null makes Count throw.
            int divideCount = stakeNumber.Count(c => c == StakeDivider);
            if (divideCount != 1)
            {
                // 无或不止一个+，则格式不正确
                throw new FormatException("桩号字符串的格式不正确");
            }

            int index = stakeNumber.IndexOf(StakeDivider);
            if (index <= 0 || index >= stakeNumber.Length - 1)
            {
                // 开头为加号，或末尾为加号，则格式不正确
                throw new FormatException("桩号字符串的格式不正确");
            }

            var str1 = stakeNumber.Substring(0, index);
            var str2 = stakeNumber.Substring(index + 1);

            if (!double.TryParse(str1, out double value1))
            {
                throw new FormatException("桩号字符串的格式不正确");
            }

            if(!double.TryParse(str2, out double value2))
            {
                throw new FormatException("桩号字符串的格式不正确");
            }

            return value1 * StakeDistance + value2;
        }
    }
}
