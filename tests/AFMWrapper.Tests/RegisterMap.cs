using System.Collections.Generic;
using System.Linq;
using AFMWrapper;

namespace AFMWrapper.Tests
{
    /// <summary>
    /// A register map as a caller builds it: channel 0 enabled on AIN1 - AIN0, channel n on
    /// AIN(2n+1) - AIN(2n), every channel on setup 0 (sinc5, ODR code 10, unipolar, no buffers).
    /// </summary>
    class RegisterMap : Dictionary<string, int>
    {
        // AVdd1, AVdd2, AVss, DVdd, SCLK, MCLK, VREF+, VREF-
        public double[] Supplies = { 5, 5, 0, 3.3, 10e6, 16e6, 2.5, 0 };
        // AIN k at 0.01 k^2 V, so channel n reads 0.01 (4n + 1) V.
        public double[] Vin = Enumerable.Range(0, 17).Select(k => 0.01 * k * k).ToArray();

        public RegisterMap(int channels)
        {
            foreach (string name in new[] { "CONTREAD", "WL16", "WL32", "CRC_EN", "DATA_STAT", "REFEN", "MODE", "SINGCYC", "CLOCKSEL" })
                this[name] = 0;
            foreach (string name in new[] { "SINC3_MAP", "BIPOLAR", "REFSEL", "FILTCON", "ORDER", "ENHFILTEN", "ENHFILT", "AINBUFN", "AINBUFP", "REFBUFN", "REFBUFP" })
                this[name + "0"] = 0;
            this["ODR0"] = 10;
            for (int n = 0; n < channels; n++)
            {
                this["CHEN" + n] = n == 0 ? 1 : 0;
                this["SETUP" + n] = 0;
                this["AINPOS" + n] = 2 * n % 16 + 1;
                this["AINNEG" + n] = 2 * n % 16;
            }
        }

        /// <summary>
        /// Hands the map to the wrapper as UpdateAFMProperties takes it.
        /// </summary>
        public string Load(AD717xWrapper wrapper)
        {
            return wrapper.UpdateAFMProperties(Keys.ToArray(), Values.ToArray(), Supplies, Vin);
        }
    }
}
