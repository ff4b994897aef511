// Stand-in for the ADC performance model library, not the real model: an AD717x channel computed
// with plain formulas of its own (an ideal sinc filter, Gaussian noise and fixed block currents).
using System;
using System.Linq;

namespace Adi.Secad.Afm.Ad717x
{
    public class Ad717xSiliconSettings : AbstractSiliconSettings
    {
        // The hfFreq rows are this long; HfNumPoints of their points are filled.
        const int HfRowLength = 1024;
        // The frequency response spans 0 Hz to this many times the single-channel rate.
        const double HfSpan = 4;
        // Noise density of the conversions [V/sqrt(Hz)]
        const double NoiseDensity = 50e-9;
        // Supply currents of the blocks [A]
        const double CoreAIdd1 = 0.35e-3, CoreAIdd2 = 0.1e-3, CoreDIdd1 = 0.5e-3;
        const double InputBufferAIdd1 = 0.2e-3, ReferenceBufferAIdd1 = 0.1e-3;
        const double InternalReferenceAIdd1 = 0.05e-3, InternalOscillatorDIdd1 = 0.2e-3;

        double decimation;

        public Products Product { get; }

        UserInputs input => (UserInputs)Inputs;
        PerformanceOutputs output => (PerformanceOutputs)Outputs;

        public Ad717xSiliconSettings(Products product)
        {
            Product = product;
            Inputs = new UserInputs();
            Outputs = new PerformanceOutputs();
            HfNumPoints = 1000;
        }

        /// <summary>
        /// Rates and settling times from the filter settings; the modulator runs at mClk / 2.
        /// </summary>
        public override void RunTsettle()
        {
            decimation = input.sinc3MapEnable ? 32.0 * input.fs : 32.0 * Math.Pow(2, input.odrCase);
            output.fadcSingleChannel = input.mClk / 2 / decimation;
            output.tSettleSingleChannel = output.tSettle = input.sincOrder / output.fadcSingleChannel;
            output.fadc = input.numberOfChannelsEnabled > 1 ? 1 / (input.numberOfChannelsEnabled * output.tSettle) : output.fadcSingleChannel;
            output.fNotchWithAverages = output.fadcSingleChannel;
            output.dllMessage = "";
        }

        // The sinc filter's gain [dB] at f [Hz].
        double GainDb(double f)
        {
            double fMod = input.mClk / 2;
            double denominator = decimation * Math.Sin(Math.PI * f / fMod);
            double ratio = denominator == 0 ? 1 : Math.Sin(Math.PI * f * decimation / fMod) / denominator;
            return 20 * input.sincOrder * Math.Log10(Math.Abs(ratio));
        }

        public override void RunPassbandMinus3dbFreqAndHf()
        {
            RunTsettle();
            output.hfFreq = new[] { new double[HfRowLength], new double[HfRowLength] };
            output.passbandMinus3dbFreq = 0;
            for (int k = 0; k < HfNumPoints; k++)
            {
                double f = k * HfSpan * output.fadcSingleChannel / HfNumPoints;
                output.hfFreq[0][k] = f;
                output.hfFreq[1][k] = GainDb(f);
                if (output.passbandMinus3dbFreq == 0 && output.hfFreq[1][k] <= -3)
                    output.passbandMinus3dbFreq = f;
            }
        }

        public override void RunFreqRejection()
        {
            RunTsettle();
            output.freq1Rejection = Rejection(input.rejectionFreq1);
            output.freq2Rejection = Rejection(input.rejectionFreq2);
        }

        // The least attenuation [dB] across f +/- bandwidthForRejectionFreqs / 2.
        double Rejection(double f)
        {
            double bandwidth = input.bandwidthForRejectionFreqs;
            return Enumerable.Range(0, 101).Min(k => -GainDb(f - bandwidth / 2 + bandwidth * k / 100));
        }

        /// <summary>
        /// Ten conversions with the input stepping at percentageTimeOfStep % of their window; the
        /// result moves linearly to the end value over the settling time after the step.
        /// </summary>
        public override void RunStepResponse()
        {
            RunTsettle();
            double period = 1 / output.fadcSingleChannel;
            double tStep = input.percentageTimeOfStep / 100 * 10 * period;
            output.stepResponseResults = Enumerable.Range(0, 5).Select(row => new double[10]).ToArray();
            for (int k = 0; k < 10; k++)
            {
                double t = k * period;
                double settled = Math.Clamp((t - tStep) / output.tSettleSingleChannel, 0, 1);
                output.stepResponseResults[2][k] = t;
                output.stepResponseResults[3][k] = t < tStep ? input.vStartOfStep : input.vEndOfStep;
                output.stepResponseResults[4][k] = input.vStartOfStep + (input.vEndOfStep - input.vStartOfStep) * settled;
            }
        }

        public override void RunPower()
        {
            int inputBuffers = (input.ainPosBufferEnable ? 1 : 0) + (input.ainNegBufferEnable ? 1 : 0);
            int referenceBuffers = (input.vRefPosBufferEnable ? 1 : 0) + (input.vRefNegBufferEnable ? 1 : 0);
            output.aIdd1 = CoreAIdd1 + inputBuffers * InputBufferAIdd1 + referenceBuffers * ReferenceBufferAIdd1
                + (input.internalRefEnable ? InternalReferenceAIdd1 : 0);
            output.aIdd2 = CoreAIdd2;
            output.dIdd1 = CoreDIdd1 + (input.mClkSelect == 0 ? InternalOscillatorDIdd1 : 0);
            output.power = input.aVdd1 * output.aIdd1 + input.aVdd2 * output.aIdd2 + input.dVdd1 * output.dIdd1;
            output.dllMessage = "";
        }

        /// <summary>
        /// numSamples results of ainPos - ainNeg with Gaussian noise, in row 3 of
        /// adcConversionResults, clipped to the reference span.
        /// </summary>
        public override int RunADCConversions()
        {
            if (input.mClk <= 0)
            {
                output.dllMessage = "Master Clock Frequency must be above 0 Hz.";
                return 1;
            }
            RunTsettle();
            double high = input.vRefPos - input.vRefNeg, low = input.biPolarEnable ? -high : 0;
            double vIn = input.ainPos - input.ainNeg, rms = NoiseDensity * Math.Sqrt(output.fadcSingleChannel);
            if (vIn < low || vIn > high)
                output.dllMessage = "Analog Input Voltage " + vIn + " V is outside the reference span " + low + " V to " + high + " V.";
            Random random = new Random(1);
            double[] results = new double[input.numSamples];
            for (int k = 0; k < results.Length; k++)
            {
                // Box-Muller transform of two uniform samples
                double gauss = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
                results[k] = Math.Clamp(vIn + rms * gauss, low, high);
            }
            output.adcConversionResults = new[] { new double[0], new double[0], new double[0], results };
            return 0;
        }
    }
}
