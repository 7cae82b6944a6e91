/*
 * Converts design sections to and from a pair of text fields, one for section lengths and one for
 * grouting pressures, each holding numbers joined by '-'. The Get methods flatten a sequence of
 * sections into one such string. The parse methods split a string back into doubles, then pair the
 * length list and the pressure list by position to build new sections. Each Try method reports
 * failure through its bool result, while its counterpart throws FormatException for the same
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxdaVel.TeltaTor.Models;

namespace IxdaVel.TeltaTor.Utils
{
    /// <summary>
    /// 工程区段和灌浆压力的类型转换
    /// </summary>
    public static class DesignSectionConverter
    {
        /// <summary>
        /// Shared separator for both strings; because it is also the minus sign, a negative value
        /// splits into an extra empty piece that fails to parse.
        /// </summary>
        private static readonly char Divider = '-';

        /// <summary>
        /// 获取区段长度的字符串
        /// </summary>
        public static string GetSectionLengthString(IEnumerable<DesignTorvetoSection> sections)
        {
            if (sections == null)
                return null;

            // Values keep the input order and the default double text form, so lengths 5 and 3.5
            // give "5-3.5"; an empty sequence gives an empty string, which the parse methods
            // reject.
            var lengths = new List<double>();

            foreach (var section in sections)
            {
                lengths.Add(section.SectionLength);
            }

            return string.Join(Divider.ToString(), lengths);
        }

        /// <summary>
        /// 获取区段压力值的字符串
        /// </summary>
        public static string GetSectionPressureString(IEnumerable<DesignTorvetoSection> sections)
        {
            if (sections == null)
                return null;

            // Built in the same order as the length string, so the two outputs line up position by
            // position when passed back to TryParseSection.
            var pressures = new List<double>();

            foreach (var section in sections)
            {
                pressures.Add(section.Pressure);
            }

            return string.Join(Divider.ToString(), pressures);
        }

        /// <summary>
        /// 转换段长或灌浆压力
        /// 段长和灌浆压力在文本框中的表示方法为： 段长（灌浆压力）- 段长（灌浆压力）
        /// 分割出（灌浆压力）
        /// </summary>
        public static bool TryParseLengthOrPressure(string lengthOrPressureString, out List<double> lengthOrPressureList)
        {
            // Created before any check, so callers get a non-null list; a failure part-way through
            // leaves the values parsed so far in it.
            lengthOrPressureList = new List<double>();

            if (string.IsNullOrWhiteSpace(lengthOrPressureString))
            {
                return false;   
            }

            // Split keeps empty pieces, so "5--3" or a trailing '-' yields an empty element that
            // fails TryParse and makes the whole call fail.
            var textArray = lengthOrPressureString.Split(Divider);

            foreach (var text in textArray)
            {
                double value;
                if (!double.TryParse(text, out value))
                {
                    return false;
                }

                lengthOrPressureList.Add(value);
            }

            return true;
        }

        /// <summary>
        /// 转换段长或灌浆压力
        /// </summary>
        /// <param name="lengthOrPressureString"></param>
        /// <returns></returns>
        public static List<double> ParseLengthOrPressure(string lengthOrPressureString)
        {
            // Mirrors TryParseLengthOrPressure but throws FormatException for a blank string or
            // any unparseable piece, so no partial list is returned.
            var list = new List<double>();

            if(string.IsNullOrWhiteSpace(lengthOrPressureString))
            {
                throw new FormatException("段长或灌浆压力的字符串格式不正确");
            }

            var textArray = lengthOrPressureString.Split(Divider);

            foreach (var text in textArray)
            {
                double value;
                if (!double.TryParse(text, out value))
                {
                    throw new FormatException("段长或灌浆压力的字符串格式不正确");
                }

                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// 转换段长和灌浆压力
        /// </summary>
        public static bool TryParseSection(string lengthString, string pressureString, out List<DesignTorvetoSection> sections)
        {
            // Stays empty on every false return, since sections are only added after both lists
            // have parsed and matched in count.
            sections = new List<DesignTorvetoSection>();

            // 分割出 段长
            // 段长转换成数组
            if (!TryParseLengthOrPressure(lengthString, out var lengthList))
            {
                return false;
            }

            // 分割出 灌浆压力
            if (!TryParseLengthOrPressure(pressureString, out var pressureList))
            {
                return false;
            }

            // Pairs are matched by position, so "5-3" with "0.4-0.6" gives sections (5, 0.4) and
            // (3, 0.6), while "5-3" with "0.4" returns false.
            if(lengthList.Count == 0 || pressureList.Count == 0 || lengthList.Count != pressureList.Count)
            {
                return false;
            }

            for(int i = 0; i < lengthList.Count; i++)
            {
                var section = new DesignTorvetoSection
                {
                    SectionLength = lengthList[i],
                    Pressure = pressureList[i],
                };

                sections.Add(section);
            }

            return true;
        }

        /// <summary>
        /// 转换段长和灌浆压力
        /// </summary>
        public static List<DesignTorvetoSection> ParseSection(string lengthString, string pressureString)
        {
            // Calls TryParseLengthOrPressure rather than the throwing method, so every failure
            // surfaces as the same FormatException message whichever field was bad.
            var sections = new List<DesignTorvetoSection>();
            // 分割出 段长
            // 段长转换成数组
            if (!TryParseLengthOrPressure(lengthString, out var lengthList))
            {
                throw new FormatException("段长或灌浆压力的字符串格式不正确");
            }

            // 分割出 灌浆压力
            if (!TryParseLengthOrPressure(pressureString, out var pressureList))
            {
                throw new FormatException("段长或灌浆压力的字符串格式不正确");
            }

            if (lengthList.Count == 0 || pressureList.Count == 0 || lengthList.Count != pressureList.Count)
            {
                throw new FormatException("段长或灌浆压力的字符串格式不正确");
            }

            for (int i = 0; i < lengthList.Count; i++)
            {
                var section = new DesignTorvetoSection
                {
                    SectionLength = lengthList[i],
                    Pressure = pressureList[i],
                };

                sections.Add(section);
            }

            return sections;
        }

    }
}
