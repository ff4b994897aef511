using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace AFMWrapper.Tests
{
    public class AD717xWrapperTests
    {
        /// <summary>
        /// Tests default to AD7175-2; the second argument names the folder passed to the wrapper as
        /// it stands.
        /// </summary>
        static AD717xWrapper Create(string part = "AD7175-2")
        {
            return new AD717xWrapper(part, "resources");
        }

        static double FAdc(AD717xWrapper wrapper)
        {
            wrapper.FilterProfile(0, out _, out _, out _, out _, out _, out double fADC);
            return fADC;
        }

        static double PowerOf(AD717xWrapper wrapper)
        {
            wrapper.Power(0, out double power, out _, out _, out _);
            return power;
        }

        static JsonElement[] TimingOf(AD717xWrapper wrapper)
        {
            // Timing returns "" on success, so checking it here fails the test on an error message
            // instead of leaving it to the JSON parser.
            Assert.Equal("", wrapper.Timing(out string json));
            return JsonDocument.Parse(json).RootElement.EnumerateArray().ToArray();
        }

        [Fact]
        public void ThePartNameSetsTheChannelsRead()
        {
            // An -8 part reads CHEN8, so Load throws once that key is removed. An unknown part
            // name reads no more than the single channel RegisterMap(1) holds.
            RegisterMap map = new RegisterMap(16);
            map.Remove("CHEN8");
            Assert.Throws<KeyNotFoundException>(() => map.Load(Create("AD7175-8")));
            Assert.Equal("", new RegisterMap(1).Load(Create("AD9999")));
        }

        [Fact]
        public void UpdateAFMPropertiesDecodesTheFilterIntoTheModel()
        {
            AD717xWrapper wrapper = Create();
            RegisterMap map = new RegisterMap(4);
            Assert.Equal("", map.Load(wrapper));
            double fAdcOfOdr10 = FAdc(wrapper);

            // A higher ODR0 code than the default must give a lower fADC.
            map["ODR0"] = 12;
            map.Load(wrapper);
            Assert.True(FAdc(wrapper) < fAdcOfOdr10);
        }

        [Fact]
        public void GetNoiseCentresEachEnabledChannelOnItsOwnInput()
        {
            AD717xWrapper wrapper = Create();
            RegisterMap map = new RegisterMap(4);
            map["CHEN2"] = 1;
            map.Load(wrapper);
            Assert.Equal("", wrapper.GetNoise(100, out double[,] noise));

            for (int ch = 0; ch < 4; ch++)
            {
                // Channels 0 and 2 are enabled and centre on 0.01 × (4·ch + 1): 0.01 for ch 0 and
                // 0.09 for ch 2. Odd channels stay disabled, so their rows are all zero, to 3
                // decimals.
                double expected = ch % 2 == 0 ? 0.01 * (4 * ch + 1) : 0;
                for (int j = 0; j < 100; j++)
                    Assert.Equal(expected, noise[ch, j], 3);
            }
        }

        [Fact]
        public void FilterProfilePairsEveryFrequencyWithItsGain()
        {
            AD717xWrapper wrapper = Create();
            new RegisterMap(4).Load(wrapper);
            wrapper.FilterProfile(0, out double[] hfX, out double[] hfY, out double passband, out _, out _, out double fADC);

            Assert.Equal(hfX.Length, hfY.Length);
            // The first point is 0 Hz at gain 0. Epsilon as the lower bound rules out a zero
            // passband.
            Assert.Equal(0, hfX[0]);
            Assert.Equal(0, hfY[0], 6);
            Assert.InRange(passband, double.Epsilon, fADC);
        }

        [Fact]
        public void FilterRejectionIsLargerAtTheNotchThanBelowThePassband()
        {
            AD717xWrapper wrapper = Create();
            new RegisterMap(4).Load(wrapper);
            wrapper.FilterProfile(0, out _, out _, out _, out _, out double fNotch, out _);

            Assert.Equal("", wrapper.FilterRejection(0, fNotch, fNotch / 1000, fNotch / 100, out double atNotch, out double farBelow));
            Assert.True(atNotch > farBelow);
        }

        [Fact]
        public void StepResponseMovesFromTheStartToTheEndValue()
        {
            AD717xWrapper wrapper = Create();
            new RegisterMap(4).Load(wrapper);

            // 20 samples give 10 columns of 3 rows, and row 2 runs from exactly the start value to
            // exactly the end value.
            Assert.Equal("", wrapper.StepResponse(0, 0.5, 1.5, 20, out _, out _, out double[,] step));
            Assert.Equal(3, step.GetLength(0));
            Assert.Equal(10, step.GetLength(1));
            Assert.Equal(0.5, step[2, 0]);
            Assert.Equal(1.5, step[2, 9]);
        }

        [Fact]
        public void PowerRisesWithTheInputBuffers()
        {
            AD717xWrapper wrapper = Create();
            RegisterMap map = new RegisterMap(4);
            map.Load(wrapper);
            Assert.Equal("", wrapper.Power(0, out double power, out double aIdd1, out double aIdd2, out double dIdd));
            Assert.All(new[] { power, aIdd1, aIdd2, dIdd }, current => Assert.True(current > 0));

            // The chained assignment sets both input buffers of channel 0 in one step.
            map["AINBUFP0"] = map["AINBUFN0"] = 1;
            map.Load(wrapper);
            wrapper.Power(0, out _, out double bufferedAIdd1, out _, out _);
            Assert.True(bufferedAIdd1 > aIdd1);
        }

        [Fact]
        public void TimingHoldsOnlyTheEnabledChannels()
        {
            AD717xWrapper wrapper = Create();
            RegisterMap map = new RegisterMap(4);
            map["CHEN2"] = 1;
            map.Load(wrapper);

            // Disabled channels 1 and 3 must not appear, and the enabled ones come in channel
            // order.
            Assert.Equal(new[] { 0, 2 }, TimingOf(wrapper).Select(interval => interval.GetProperty("channel").GetInt32()));

            // CONTREAD 1 reads the data without a command byte
            int bitsOfCommandedRead = TimingOf(wrapper)[0].GetProperty("bits").GetInt32();
            map["CONTREAD"] = 1;
            map.Load(wrapper);
            Assert.Equal(bitsOfCommandedRead - 8, TimingOf(wrapper)[0].GetProperty("bits").GetInt32());
        }

        [Theory]
        [InlineData(17, 0, true, "TempSensor+ has been selected as an input for channel 1.")]
        [InlineData(0, 18, true, "TempSensor- has been selected as an input for channel 1.")]
        [InlineData(17, 18, true, "")]
        [InlineData(18, 17, true, "")]
        [InlineData(19, 0, true, "((AVDD1 - AVSS)/5)+ has been selected as an input for channel 1.")]
        [InlineData(0, 20, true, "((AVDD1 - AVSS)/5)- has been selected as an input for channel 1.")]
        [InlineData(19, 20, true, "")]
        [InlineData(20, 19, true, "")]
        [InlineData(17, 0, false, "")]
        public void InputPairsAreCheckedOnEnabledChannels(int ainPos, int ainNeg, bool enabled, string expected)
        {
            RegisterMap map = new RegisterMap(4);
            // A disabled channel's input pair is never checked, so an unpaired TempSensor+ gives
            // "".
            map["CHEN1"] = enabled ? 1 : 0;
            map["AINPOS1"] = ainPos;
            map["AINNEG1"] = ainNeg;

            string err = map.Load(Create());
            // StartsWith because the message goes on past the channel sentence. A sensor pair on
            // one channel passes in either order.
            if (expected == "")
                Assert.Equal("", err);
            else
                Assert.StartsWith(expected, err);
        }

        [Fact]
        public void InputsOutsideTheSupplyLimitsAreReported()
        {
            RegisterMap map = new RegisterMap(4);
            // 5.05 V is within the limit and 5.06 V is outside it, so the bound lies between them.
            map.Vin[5] = 5.05;
            Assert.Equal("", map.Load(Create()));

            // The limit message replaces that of an unpaired TempSensor+ on channel 0.
            map.Vin[5] = 5.06;
            map["AINPOS0"] = 17;
            Assert.StartsWith("AIN5 is outside of the limits", map.Load(Create()));
        }

        [Fact]
        public void GetNoiseNamesTheChannelOfAnInputOutsideTheReferenceAndKeepsFailedRowsZero()
        {
            AD717xWrapper wrapper = Create();
            RegisterMap map = new RegisterMap(4);
            map["CHEN2"] = 1;
            // channel 2 reads 3 V - 0.16 V, above VREF+ - VREF- = 2.5 V
            map.Vin[5] = 3;
            map.Load(wrapper);
            string msg = wrapper.GetNoise(10, out _);
            Assert.StartsWith("Channel 2: ", msg);
            Assert.Contains("Analog Input Voltage", msg);

            // MCLK 0: no conversion runs
            map.Supplies[5] = 0;
            map.Load(wrapper);
            wrapper.GetNoise(10, out double[,] noise);
            Assert.All(noise.Cast<double>(), sample => Assert.Equal(0, sample));
        }

        [Fact]
        public void AD7177_2ReadsItsWordLengthFromWL32()
        {
            AD717xWrapper wrapper = Create("AD7177-2");
            RegisterMap map = new RegisterMap(4);
            // Reloading on every call makes the WL32 change reach the wrapper before the read
            // window is measured.
            double ReadTime()
            {
                map.Load(wrapper);
                JsonElement read = TimingOf(wrapper)[0];
                return read.GetProperty("readEnd").GetDouble() - read.GetProperty("readStart").GetDouble();
            }
            double readTimeOfWL32Off = ReadTime();

            map["WL32"] = 1;
            Assert.True(ReadTime() > readTimeOfWL32Off);
        }

        [Theory]
        [InlineData("AD7172-4", "REFEN")]
        [InlineData("AD7176-2", "AINBUFP0", "AINBUFN0", "REFBUFP0", "REFBUFN0")]
        public void PartsWithoutABitIgnoreIt(string part, params string[] bits)
        {
            AD717xWrapper wrapper = Create(part);
            RegisterMap map = new RegisterMap(8);
            map.Load(wrapper);
            double power = PowerOf(wrapper);

            foreach (string bit in bits)
                map[bit] = 1;
            map.Load(wrapper);
            Assert.Equal(power, PowerOf(wrapper));
        }

        [Fact]
        public void Sinc3MappingIgnoresTheTopBitOfFiltcon()
        {
            AD717xWrapper wrapper = Create();
            RegisterMap map = new RegisterMap(4);
            map["SINC3_MAP0"] = 1;
            map["FILTCON0"] = 100;
            map.Load(wrapper);
            double fAdc = FAdc(wrapper);

            // 0x8000 | 100 = 32868. With SINC3_MAP0 set, bit 15 must not change fADC.
            map["FILTCON0"] = 0x8000 | 100;
            map.Load(wrapper);
            Assert.Equal(fAdc, FAdc(wrapper));
        }
    }
}
