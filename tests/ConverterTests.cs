/*
 * Tests the three text converters without a database: design sections as dash-separated lengths
 * and pressures, water-cement ratios as "a:b" or a bare number, and stakes as "a+b". Each Theory
 * checks bad text from both sides: the Try method returns false, and the Parse method throws
 * FormatException for the same input.
 */
using System;
using System.Linq;
using IxdaVel.TeltaTor.Utils;
using Xunit;

namespace IxdaVel.TeltaTor.Tests
{
    /// <summary>
    /// Jobs 18 to 20, under the invariant culture that DbTest sets for this assembly.
    /// </summary>
    public class ConverterTests
    {
        [Fact]
        public void SectionTextPairsLengthsWithPressures()
        {
            // Lengths and pressures are paired by position, so "2-3-5" with "0.5-0.8-1.0" gives
            // 2/0.5, 3/0.8 and 5/1.0.
            var sections = DesignSectionConverter.ParseSection("2-3-5", "0.5-0.8-1.0");
            Assert.Equal(new[] { 2.0, 3, 5 }, sections.Select(s => s.SectionLength));
            Assert.Equal(new[] { 0.5, 0.8, 1.0 }, sections.Select(s => s.Pressure));
            Assert.Equal("2-3-5", DesignSectionConverter.GetSectionLengthString(sections));
            // Written back with plain double formatting, 1.0 becomes "1".
            Assert.Equal("0.5-0.8-1", DesignSectionConverter.GetSectionPressureString(sections));
            Assert.True(DesignSectionConverter.TryParseSection("2-3", "0.5-0.8", out var parsed));
            Assert.Equal(2, parsed.Count);
            // ParseLengthOrPressure reads a single dash list into numbers.
            Assert.Equal(new[] { 1.5, 2 }, DesignSectionConverter.ParseLengthOrPressure("1.5-2"));
        }

        [Theory]
        [InlineData("2-3", "0.5")]
        [InlineData("2--3", "0.5-0.8-1")]
        [InlineData(" ", "0.5")]
        public void SectionTextRefusesBadInput(string lengths, string pressures)
        {
            Assert.False(DesignSectionConverter.TryParseSection(lengths, pressures, out var sections));
            // On failure Try returns an empty list, not null.
            Assert.Empty(sections);
            Assert.Throws<FormatException>(() => DesignSectionConverter.ParseSection(lengths, pressures));
        }

        [Fact]
        public void RatioText()
        {
            // "2:4" reads as 2 / 4 = 0.5, and a bare "0.6" is accepted as it is. ToRatio writes
            // the value over 1, so 0.8 becomes "0.8:1" and 2 becomes "2:1", and the text parses
            // back to the same value.
            Assert.Equal(0.5, RatioConverter.ParseRatio("2:4"));
            Assert.True(RatioConverter.TryParseRatio("0.6", out var bare));
            Assert.Equal(0.6, bare);
            Assert.Equal("0.8:1", RatioConverter.ToRatio(0.8));
            Assert.Equal(0.8, RatioConverter.ParseRatio(RatioConverter.ToRatio(0.8)));
            Assert.Equal("2:1", RatioConverter.ToRatio(2));
        }

        [Theory]
        [InlineData("1:0")]
        [InlineData(":1")]
        [InlineData("1:")]
        [InlineData("1:2:3")]
        public void RatioTextRefusesBadInput(string text)
        {
            Assert.False(RatioConverter.TryParseRatio(text, out var value));
            // On failure Try sets the value to NaN, not to 0.
            Assert.True(double.IsNaN(value));
            Assert.Throws<FormatException>(() => RatioConverter.ParseRatio(text));
        }

        [Fact]
        public void StakeText()
        {
            // "1+250" reads as 1 × 1000 + 250 = 1250 and "0+001" reads as 1. ToString turns 1250.5
            // back into "1+250.5" and turns null into null.
            Assert.Equal(1250, StakeConverter.ParseStake("1+250"));
            Assert.True(StakeConverter.TryParseStake("0+001", out var stake));
            Assert.Equal(1, stake);
            Assert.Equal("1+250.5", StakeConverter.ToString(1250.5));
            Assert.Null(StakeConverter.ToString(null));
        }

        [Theory]
        [InlineData("1250")]
        [InlineData("1+2+3")]
        [InlineData("+250")]
        [InlineData("1+")]
        [InlineData("1+a")]
        public void StakeTextRefusesBadInput(string text)
        {
            Assert.False(StakeConverter.TryParseStake(text, out _));
            Assert.Throws<FormatException>(() => StakeConverter.ParseStake(text));
        }
    }
}
