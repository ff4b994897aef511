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
    }
}
