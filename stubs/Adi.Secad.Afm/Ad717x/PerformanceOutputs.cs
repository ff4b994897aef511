// Stand-in for the ADC performance model library, not the real model: one channel's results.
namespace Adi.Secad.Afm.Ad717x
{
    public class PerformanceOutputs
    {
        /// <summary>
        /// "" when the last run went well.
        /// </summary>
        public string dllMessage = "";

        // rates [Hz] and settling times [s]
        public double fadc;
        public double fadcSingleChannel;
        public double tSettle;
        public double tSettleSingleChannel;
        public double fNotchWithAverages;

        /// <summary>
        /// Row 3: the conversion results [V].
        /// </summary>
        public double[][] adcConversionResults;

        /// <summary>
        /// Row 0: frequencies [Hz], row 1: gain [dB].
        /// </summary>
        public double[][] hfFreq;
        public double passbandMinus3dbFreq;
        public double freq1Rejection;
        public double freq2Rejection;

        /// <summary>
        /// Rows 2 to 4: each conversion's time [s], the input then [V] and the result [V].
        /// </summary>
        public double[][] stepResponseResults;

        // supply currents [A] and power [W]
        public double aIdd1;
        public double aIdd2;
        public double dIdd1;
        public double power;

        /// <summary>
        /// The timing diagram as JSON.
        /// </summary>
        public string timingCode;
    }
}
