using System.Collections.Generic;
using Xunit;

namespace AFMWrapper.Tests
{
    public class AD717xWrapperTests
    {
        static AD717xWrapper Create(string part = "AD7175-2")
        {
            return new AD717xWrapper(part, "resources");
        }

        static double FAdc(AD717xWrapper wrapper)
        {
            wrapper.FilterProfile(0, out _, out _, out _, out _, out _, out double fADC);
            return fADC;
        }

        [Fact]
        public void UpdateAFMPropertiesDecodesTheFilterIntoTheModel()
        {
            AD717xWrapper wrapper = Create();
            RegisterMap map = new RegisterMap(4);
            Assert.Equal("", map.Load(wrapper));
            double fAdcOfOdr10 = FAdc(wrapper);

            map["ODR0"] = 12;
            map.Load(wrapper);
            Assert.True(FAdc(wrapper) < fAdcOfOdr10);
        }

        [Fact]
        public void FilterProfilePairsEveryFrequencyWithItsGain()
        {
            AD717xWrapper wrapper = Create();
            new RegisterMap(4).Load(wrapper);
            wrapper.FilterProfile(0, out double[] hfX, out double[] hfY, out double passband, out _, out _, out double fADC);

            Assert.Equal(hfX.Length, hfY.Length);
            Assert.Equal(0, hfX[0]);
            Assert.Equal(0, hfY[0], 6);
            Assert.InRange(passband, double.Epsilon, fADC);
        }
    }
}
