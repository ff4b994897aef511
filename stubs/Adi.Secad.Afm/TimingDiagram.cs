// Stand-in for the ADC performance model library, not the real model: lays out each enabled
// channel's conversion and data read as JSON intervals [s].
using Adi.Secad.Afm.Ad717x;
using System.Collections.Generic;
using System.Text.Json;

namespace Adi.Secad.Afm
{
    public class TimingDiagram
    {
        /// <summary>
        /// The enabled channels convert in order, each read at sClk while the next converts. The
        /// JSON and any message go to the first settings' outputs.
        /// </summary>
        public void RunTimingDiagram(AbstractSiliconSettings[] siliconSettings)
        {
            PerformanceOutputs first = (PerformanceOutputs)siliconSettings[0].Outputs;
            List<object> intervals = new List<object>();
            string message = "";
            double time = 0;
            for (int channel = 0; channel < siliconSettings.Length; channel++)
            {
                Ad717xSiliconSettings settings = (Ad717xSiliconSettings)siliconSettings[channel];
                UserInputs input = (UserInputs)settings.Inputs;
                if (!input.channel)
                    continue;
                settings.RunTsettle();
                double tSettle = ((PerformanceOutputs)settings.Outputs).tSettleSingleChannel;
                int wordBits = input.dataWordLength != 1 ? 24 : settings.Product == Products.AD7177_2 ? 32 : 16;
                int bits = wordBits + (input.dataPlusStatusEnable ? 8 : 0) + (input.crcMode != 0 ? 8 : 0)
                    + (input.continuousReadEnable ? 0 : 8);
                double readTime = bits / input.sClk;
                intervals.Add(new { channel, conversionStart = time, conversionEnd = time + tSettle, readStart = time + tSettle, readEnd = time + tSettle + readTime, bits });
                if (readTime > tSettle)
                    message = "The data read of channel " + channel + " does not end before the next conversion does.";
                time += tSettle;
            }
            first.timingCode = JsonSerializer.Serialize(intervals);
            first.dllMessage = message;
        }
    }
}
