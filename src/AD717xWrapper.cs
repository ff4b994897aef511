/*
 * Wraps sixteen per-channel silicon-settings model objects for one converter part and exposes them
 * through flat, array-based methods. The constructor picks the part and its channel count from a
 * string, then creates one settings object per slot and points each one at files in a resource
 * folder. UpdateAFMProperties turns parallel name/value arrays into a bitfield dictionary, and
 * DecodeRegmap copies those register values, along with supply, clock, reference and input
 * voltages, into each channel's inputs. This must happen before the analysis methods run, so that
 * they see the current inputs. GetNoise, FilterProfile, FilterRejection, StepResponse, Power and
 * Timing then run model analyses, read the outputs, and return the model's message string.
 */
using Adi.Secad.Afm;
using Adi.Secad.Afm.Ad717x;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace AFMWrapper
{
    public class AD717xWrapper
    {

        /// <summary>
        /// There are always sixteen slots, whatever the part. Slots at or above numChannels are
        /// created and given paths, but DecodeRegmap never writes their inputs, so they keep the
        /// inputs they were created with.
        /// </summary>
        AbstractSiliconSettings[] siliconSettings = new AbstractSiliconSettings[16];

        /// <summary>
        /// Bounds the channel loops in DecodeRegmap. The constructor sets it to 4, 8 or 16, or to 1
        /// for an unrecognised part string.
        /// </summary>
        int numChannels;
        /// <summary>
        /// Counts UpdateAFMProperties calls. The constructor resets it to zero.
        /// </summary>
        int runCounter;
        /// <summary>
        /// Chooses which settings model the factory builds. It also switches the part-specific
        /// decoding in DecodeRegmap: which word-length field is read, and whether the
        /// reference-enable and buffer fields are read.
        /// </summary>
        Products genericName = Products.AD7175_2;
        public AD717xWrapper(string generic, string resourceFolderParentPath)
        {

            // An unrecognised string falls back to the first part's model with a single decoded
            // channel, so construction still succeeds. For example, "AD7175-4" yields numChannels
            // 1.
            switch (generic)
            {
                case "AD7175-2": genericName = Products.AD7175_2; numChannels = 4; break;
                case "AD7175-8": genericName = Products.AD7175_8; numChannels = 16; break;
                case "AD7172-2": genericName = Products.AD7172_2; numChannels = 4; break;
                case "AD7172-4": genericName = Products.AD7172_4; numChannels = 8; break;
                case "AD7177-2": genericName = Products.AD7177_2; numChannels = 4; break;
                case "AD7176-2": genericName = Products.AD7176_2; numChannels = 4; break;
                case "AD7173-8": genericName = Products.AD7173_8; numChannels = 16; break;
                default: genericName = Products.AD7175_2; numChannels = 1; break;
            }

            runCounter = 0;

            for (int i = 0; i < 16; i++)
            {
                siliconSettings[i] = SiliconSettingsFactory.createSiliconSettings(genericName);
                // Both paths are built by inserting a backslash, so a parent path that already
                // ends in one produces a doubled separator.
                siliconSettings[i].MotifFullPath = resourceFolderParentPath + "\\MOTIF.dll";
                // The hypermap file name is read from the freshly created settings object, so it
                // can only be joined after the factory call.
                siliconSettings[i].noiseHypermapFullPath = resourceFolderParentPath + "\\" + siliconSettings[i].noiseHypermapFilename;
            }
        }

        /// <summary>
        /// bitfieldNames and bitfieldValues are parallel arrays: the i-th name gets the i-th value.
        /// A repeated name keeps its last value, and a values array shorter than the names array
        /// throws IndexOutOfRangeException. The result is DecodeRegmap's error text, which is empty
        /// when every check passes.
        /// </summary>
        public string UpdateAFMProperties(string[] bitfieldNames, int[] bitfieldValues, double[] simPerameters, double[] vin)
        {
            // The dictionary is rebuilt on every call, so it holds only the names passed this
            // time. A field that DecodeRegmap looks up but that was not passed throws
            // KeyNotFoundException.
            Dictionary<string, int> bitfield = new Dictionary<string, int>();

            string err;
            int count = 0;
            foreach (string name in bitfieldNames)
                bitfield[name] = bitfieldValues[count++];

            err = DecodeRegmap(bitfield, simPerameters, vin);

            // The counter advances even when err is non-empty, because decoding problems come back
            // as text rather than as exceptions.
            runCounter++;

            return err;
        }


        /// <summary>
        /// Runs conversions on every slot whose channel flag is set and copies row 3 of each result
        /// into that slot's row of a 16 x numPoints array. Disabled channels, and channels whose
        /// run returns non-zero, leave their row at zero.
        /// </summary>
        public string GetNoise(int numPoints, out double[,] NoiseData)
        {
            UserInputs input;
            PerformanceOutputs outputs;


            string msg = "";
            int ch = 0;

            double[,] noise = new double[16, numPoints];

            for (int i = 0; i < 16; i++)
            {
                input = (UserInputs)siliconSettings[i].Inputs;
                outputs = (PerformanceOutputs)siliconSettings[i].Outputs;

                if (input.channel)
                {
                    // The sample count is written before RunADCConversions so the run is asked for
                    // the same number of points that the copy loop reads.
                    input.numSamples = numPoints;

                    int err = siliconSettings[i].RunADCConversions();
                    if (err == 0)
                    {
                        for (int j = 0; j < numPoints; j++)
                        {
                            noise[i, j] = outputs.adcConversionResults[3][j];
                        }
                    }
                    // The message is captured whether or not the run succeeded. It is overwritten
                    // only while still empty, so msg ends up as the first non-empty dllMessage
                    // among enabled channels, and ch records that slot.
                    if (msg == "")
                    {
                        msg = outputs.dllMessage;
                        ch = i;
                    }
                }



            }
            // copy the data into the parameter
            NoiseData = noise;
            // Only messages mentioning the analog input voltage get the channel prefix. For
            // example, such a message from slot 2 becomes "Channel 2: " followed by the message.
            if (msg.Contains("Analog Input Voltage"))
            {
                msg = "Channel " + ch + ": " + msg;
            }
            // return the resulting message
            return msg;


        }

        /// <summary>
        /// Runs the passband and frequency-response analysis, then the settling-time analysis, on
        /// one slot and reads both results from its outputs. A channel outside 0 to 15 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string FilterProfile(int channel, out double[] HF_X, out double[] HF_Y, out double Passband, out double TSettle, out double fNotch, out double fADC)
        {
            PerformanceOutputs outputs = (PerformanceOutputs)siliconSettings[channel].Outputs;
            siliconSettings[channel].RunPassbandMinus3dbFreqAndHf();
            siliconSettings[channel].RunTsettle();

            // Row 0 of hfFreq goes to HF_X and row 1 goes to HF_Y.
            HF_X = outputs.hfFreq[0];
            HF_Y = outputs.hfFreq[1];
            // Both rows are trimmed to the HfNumPoints points that the model fills.
            HF_X = HF_X.Take(siliconSettings[channel].HfNumPoints).ToArray();
            HF_Y = HF_Y.Take(siliconSettings[channel].HfNumPoints).ToArray();

            Passband = outputs.passbandMinus3dbFreq;
            TSettle = outputs.tSettle;
            fADC = outputs.fadc;
            // The notch value reported is the one that includes averaging.
            fNotch = outputs.fNotchWithAverages;



            return outputs.dllMessage;
        }
        /// <summary>
        /// The two frequencies and the bandwidth are written into the channel's inputs before the
        /// rejection run. They stay there for any later run on that slot.
        /// </summary>
        public string FilterRejection(int channel, double f1, double f2, double bandwidth, out double rej_f1, out double rej_f2)
        {
            UserInputs input = (UserInputs)siliconSettings[channel].Inputs;
            PerformanceOutputs outputs = (PerformanceOutputs)siliconSettings[channel].Outputs;
            AbstractSiliconSettings selectedSettings = siliconSettings[channel];

            input.bandwidthForRejectionFreqs = bandwidth;
            input.rejectionFreq1 = f1;
            input.rejectionFreq2 = f2;

            selectedSettings.RunFreqRejection();
            rej_f1 = outputs.freq1Rejection;
            rej_f2 = outputs.freq2Rejection;



            return outputs.dllMessage;
        }

        /// <summary>
        /// The step start, end and position are stored in the channel's inputs before
        /// RunStepResponse. stepPos goes to the percentage-of-time field.
        /// </summary>
        public string StepResponse(int channel, double stepStart, double stepEnd, double stepPos, out double fADC, out double TSettle, out double[,] stepResponse)
        {
            UserInputs input = (UserInputs)siliconSettings[channel].Inputs;
            PerformanceOutputs outputs = (PerformanceOutputs)siliconSettings[channel].Outputs;
            AbstractSiliconSettings selectedSettings = siliconSettings[channel];

            input.vStartOfStep = stepStart;
            input.vEndOfStep = stepEnd;
            input.percentageTimeOfStep = stepPos;

            selectedSettings.RunStepResponse();


            // Copies the first 10 points of rows 2, 3 and 4 of stepResponseResults into rows 0, 1
            // and 2. For example, stepResult[1, 4] comes from stepResponseResults[3][4].
            double[,] stepResult = new double[3, 10];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    stepResult[i, j] = outputs.stepResponseResults[i + 2][j];
                }
            }
            stepResponse = stepResult;

            // Reads the single-channel rate and settling time, not the fadc and tSettle fields
            // that FilterProfile reads.
            fADC = outputs.fadcSingleChannel;
            TSettle = outputs.tSettleSingleChannel;
            return outputs.dllMessage;
        }

        /// <summary>
        /// Runs the power analysis on one slot and returns its supply currents and total power.
        /// DIDD comes from the dIdd1 field.
        /// </summary>
        public string Power(int channel, out double power, out double AIDD1, out double AIDD2, out double DIDD)
        {
            PerformanceOutputs outputs = (PerformanceOutputs)siliconSettings[channel].Outputs;
            AbstractSiliconSettings selectedSettings = siliconSettings[channel];

            selectedSettings.RunPower();

            AIDD1 = outputs.aIdd1;
            AIDD2 = outputs.aIdd2;
            power = outputs.power;
            DIDD = outputs.dIdd1;

            return outputs.dllMessage;
        }

        /// <summary>
        /// The timing run receives the whole settings array, but the timing code and the message
        /// are read only from slot 0's outputs.
        /// </summary>
        public string Timing(out string JSON)
        {
            PerformanceOutputs outputs = (PerformanceOutputs)siliconSettings[0].Outputs;
            TimingDiagram timingDiagram = new TimingDiagram();
            timingDiagram.RunTimingDiagram(siliconSettings);

            JSON = outputs.timingCode;



            return outputs.dllMessage;

        }

        /// <summary>
        /// Looks up fields by a base name plus either the channel index (CHEN, SETUP, AINPOS,
        /// AINNEG) or the setup index that the channel's SETUP field selects (FILTCON, ODR, ORDER,
        /// BIPOLAR, REFSEL, buffer bits). It writes the inputs of channels 0 to numChannels - 1.
        /// Each failed check overwrites err, so only the last message survives, and any input-range
        /// error from the final loop wins.
        /// </summary>
        private string DecodeRegmap(Dictionary<string, int> bitfield, double[] simPerameters, double[] vin)
        {
            UserInputs[] input = new UserInputs[16];
            int count = 0;
            int activeChannels;
            string err;

            foreach (AbstractSiliconSettings siliconSetting in siliconSettings)
                input[count++] = (UserInputs)siliconSetting.Inputs;
            activeChannels = 0;

            err = "";

            // loops through the channels
            // SETS CHANNEL CONSTANTS

            for (int i = 0; i < numChannels; i++)
            {
                // A channel counts as enabled only when its CHEN value is exactly 1.
                input[i].channel = bitfield["CHEN" + i] == 1;
                // The enable count is a sum of raw CHEN values. For example, CHEN0 = 1, CHEN1 = 1,
                // CHEN2 = 0, CHEN3 = 0 gives 2. This loop must finish before the next one, because
                // every channel is given this total.
                activeChannels = activeChannels + bitfield["CHEN" + i];
            }

            count = 0;
            for (; count < numChannels; count++)
            {

                input[count].showNamesInTimingDiagram = false;
                input[count].allInputsChecked = false;
                input[count].continuousReadEnable = bitfield["CONTREAD"] == 1;
                // if AD7177 then select 32 bit word length
                if (genericName == Products.AD7177_2)
                    input[count].dataWordLength = bitfield["WL32"];
                else
                    input[count].dataWordLength = bitfield["WL16"];
                input[count].crcMode = bitfield["CRC_EN"];
                input[count].dataPlusStatusEnable = bitfield["DATA_STAT"] == 1;
                // no refen for AD7172_4 so set to false
                if (genericName == Products.AD7172_4)
                    input[count].internalRefEnable = false;
                else
                    input[count].internalRefEnable = bitfield["REFEN"] == 1;
                // A MODE value of 1 sets singleOrContinuousConv to false; any other value sets it
                // to true.
                input[count].singleOrContinuousConv = bitfield["MODE"] != 1;
                input[count].zeroLatencyEnable = bitfield["SINGCYC"] == 1;


                // Every decoded channel gets the same total. With two enabled channels, each one
                // gets a count of 2 and is marked multi-channel.
                input[count].numberOfChannelsEnabled = activeChannels;
                input[count].singleOrMultiChannel = activeChannels > 1;
                // Master Clock Input 
                // 0 => internal oscillator
                // 1 => xtal 1
                input[count].mClkSelect = bitfield["CLOCKSEL"];

                // Master Clock Freqency [Hz]
                input[count].mClk = simPerameters[5];
                // Serial Clock Frequency [Hz] 
                input[count].sClk = simPerameters[4];

                // Analog Voltage Supply (AVdd1 - AVss) [V]
                input[count].aVdd1 = simPerameters[0];
                // Analog Voltage Supply (AVdd2 - AVss) [V]
                input[count].aVdd2 = simPerameters[1];
                // Analog Voltage Supply (AVss) [V]
                input[count].aVss1 = simPerameters[2];
                // Digital Voltage Supply (DVdd1) [V]
                input[count].dVdd1 = simPerameters[3];
                // setup mapping and buffer config
                int setupIndex = bitfield["SETUP" + count];

                // setup
                // sinc3 Mapping Enable
                input[count].sinc3MapEnable = bitfield["SINC3_MAP" + setupIndex] == 1;
                
                // Set Bipolar
                input[count].biPolarEnable = bitfield["BIPOLAR" + setupIndex] == 1;
                // Reference Select
                input[count].referenceSelect = bitfield["REFSEL" + setupIndex];
                // Sinc3 mapping enable
                if (input[count].sinc3MapEnable)
                {
                    // set sinc3 odr from the LSBs [14:0]
                    input[count].fs = bitfield["FILTCON" + setupIndex] & 0x7FFF;
                    // set sinc order to 3 fir not selected
                    input[count].sincOrder = 3;
                    // With sinc3 mapping on, fs comes from FILTCON's low 15 bits (0x8010 gives
                    // 16), and the FIR filter is switched off. odrCase and firFilterSelect keep
                    // their earlier values.
                    input[count].firFilterEnable = false;


                }
                else
                {
                    // Filter ODR  
                    // For Sinc mapping disabled LOOK-UP TABLE
                    input[count].odrCase = bitfield["ODR" + setupIndex];

                    // Sinc Order                                                          
                    // 0 => 5th  1 => 3rd                                                          
                    input[count].sincOrder = bitfield["ORDER" + setupIndex] == 0 ? 5 : 3;

                    // FIR Filter Select()                                                 
                    // 0 or 1 => 50/60 Hz                                                  
                    // 2      => 50 Hz (AD7177-2 Only)                                     
                    // 3      => 60 Hz (AD7177-2 Only)                                     
                    input[count].firFilterEnable = bitfield["ENHFILTEN" + setupIndex] == 1;
                    // The FIR select value is passed through unchanged, whatever the part.
                    input[count].firFilterSelect = bitfield["ENHFILT" + setupIndex];
                }
                // there are no buffer enable bits for AD7176-2 so the buffers are left unchanged
                if (genericName != Products.AD7176_2)
                {
                    // The excluded part keeps whatever buffer settings its inputs already held,
                    // since this block is skipped for it.
                    input[count].ainNegBufferEnable = bitfield["AINBUFN" + setupIndex] == 1;
                    input[count].ainPosBufferEnable = bitfield["AINBUFP" + setupIndex] == 1;
                    input[count].vRefNegBufferEnable = bitfield["REFBUFN" + setupIndex] == 1;
                    input[count].vRefPosBufferEnable = bitfield["REFBUFP" + setupIndex] == 1;
                }


              
                input[count].biPolarEnable = bitfield["BIPOLAR" + setupIndex] == 1;
                // The reference voltages are set before the input switches because codes 21 and 22
                // copy them into ainPos and ainNeg. Setting them later would copy the previous
                // call's values.
                input[count].vRefPos = simPerameters[6];
                input[count].vRefNeg = simPerameters[7];

                // get the AINPOS for this channel
                int ainpos = bitfield["AINPOS" + count];

                // reset Temp sensor to false on each loop
                input[count].tempSensorEnable = false;
                // Both input switches set these shared flags, so a pair is complete whichever side
                // picks each half. For example, AINPOS 18 with AINNEG 17 still enables the
                // temperature sensor.
                bool tempPos = false, tempNeg = false;

                bool avdd1Div5Pos = false, avdd1Div5Neg = false;

                // With aVdd1 = 5 and aVss1 = 0, the divided supply is 1.0 V.
                double avdd1Div5Voltage = (input[count].aVdd1 - input[count].aVss1) / 5d;
                
                // Codes 0 to 16 index vin directly, so vin needs at least 17 elements when those
                // codes appear. Codes 17, 18 and 20 give 0 V, 19 gives the divided supply, 21 and
                // 22 give the references, and any other code gives 0 V.
                switch (ainpos)
                {
                    case 0: input[count].ainPos = vin[0]; break;
                    case 1: input[count].ainPos = vin[1]; break;
                    case 2: input[count].ainPos = vin[2]; break;
                    case 3: input[count].ainPos = vin[3]; break;
                    case 4: input[count].ainPos = vin[4]; break;
                    case 5: input[count].ainPos = vin[5]; break;
                    case 6: input[count].ainPos = vin[6]; break;
                    case 7: input[count].ainPos = vin[7]; break;
                    case 8: input[count].ainPos = vin[8]; break;
                    case 9: input[count].ainPos = vin[9]; break;
                    case 10: input[count].ainPos = vin[10]; break;
                    case 11: input[count].ainPos = vin[11]; break;
                    case 12: input[count].ainPos = vin[12]; break;
                    case 13: input[count].ainPos = vin[13]; break;
                    case 14: input[count].ainPos = vin[14]; break;
                    case 15: input[count].ainPos = vin[15]; break;
                    case 16: input[count].ainPos = vin[16]; break;
                    case 17: input[count].ainPos = 0; tempPos = true; break;
                    case 18: input[count].ainPos = 0; tempNeg = true; break;
                    case 19: input[count].ainPos = avdd1Div5Voltage; avdd1Div5Pos = true; break;
                    case 20: input[count].ainPos = 0; avdd1Div5Neg = true; break;
                    case 21: input[count].ainPos = input[count].vRefPos; break;
                    case 22: input[count].ainPos = input[count].vRefNeg; break;
                    default: input[count].ainPos = 0; break;
                }
                // get the AINNEG for this channel
                int ainneg = bitfield["AINNEG" + count];
                // Uses the same code mapping as the positive input, including the shared pair
                // flags.
                switch (ainneg)
                {
                    case 0: input[count].ainNeg = vin[0]; break;
                    case 1: input[count].ainNeg = vin[1]; break;
                    case 2: input[count].ainNeg = vin[2]; break;
                    case 3: input[count].ainNeg = vin[3]; break;
                    case 4: input[count].ainNeg = vin[4]; break;
                    case 5: input[count].ainNeg = vin[5]; break;
                    case 6: input[count].ainNeg = vin[6]; break;
                    case 7: input[count].ainNeg = vin[7]; break;
                    case 8: input[count].ainNeg = vin[8]; break;
                    case 9: input[count].ainNeg = vin[9]; break;
                    case 10: input[count].ainNeg = vin[10]; break;
                    case 11: input[count].ainNeg = vin[11]; break;
                    case 12: input[count].ainNeg = vin[12]; break;
                    case 13: input[count].ainNeg = vin[13]; break;
                    case 14: input[count].ainNeg = vin[14]; break;
                    case 15: input[count].ainNeg = vin[15]; break;
                    case 16: input[count].ainNeg = vin[16]; break;
                    case 17: input[count].ainNeg = 0; tempPos = true; break;
                    case 18: input[count].ainNeg = 0; tempNeg = true; break;
                    case 19: input[count].ainNeg = avdd1Div5Voltage; avdd1Div5Pos = true; break;
                    case 20: input[count].ainNeg = 0; avdd1Div5Neg = true; break;
                    case 21: input[count].ainNeg = input[count].vRefPos; break;
                    case 22: input[count].ainNeg = input[count].vRefNeg; break;
                    default: input[count].ainNeg = 0; input[count].tempSensorEnable = false; break;

                }

                // The pair checks run only for enabled channels, so an incomplete pair on a
                // disabled channel produces no message.
                if (input[count].channel)
                {
                    if (tempPos && !tempNeg)
                        err = "TempSensor+ has been selected as an input for channel " + count +
                              ". Please select TempSensor- as the other input for channel " + count + ".";
                    if (tempNeg && !tempPos)
                        err = "TempSensor- has been selected as an input for channel " + count
                              + ". Please select TempSensor+ as the other input for channel " + count + ".";
                    // The sensor is enabled only when both halves were selected across the two
                    // inputs.
                    if (tempPos & tempNeg)
                        input[count].tempSensorEnable = true;
                    // For the divided-supply pair, only a lone half produces a message; a complete
                    // pair needs nothing set here.
                    if (avdd1Div5Pos && !avdd1Div5Neg)
                        err = "((AVDD1 - AVSS)/5)+ has been selected as an input for channel " + count +
                              ". Please select ((AVDD1 - AVSS)/5)- as the other input for channel " + count + ".";
                    if (avdd1Div5Neg && !avdd1Div5Pos)
                        err = "((AVDD1 - AVSS)/5)- has been selected as an input for channel " + count
                              + ". Please select ((AVDD1 - AVSS)/5)+ as the other input for channel " + count + ".";
                }

            }



            // Analog Inputs out of range limits

            double maxVolts = input[0].aVdd1 + 0.05, minVolts = input[0].aVss1 - 0.05;
            // Adding 0.05 can leave binary noise: 3.3 + 0.05 may come out just below 3.35, and
            // rounding to two places restores 3.35. The limits use channel 0's supplies, which
            // every decoded channel received from the same simPerameters.
            maxVolts = Math.Round(maxVolts, 2); // fudge to try and fix rounding errs
            minVolts = Math.Round(minVolts, 2);
            count = 0;
            // Every element of vin is checked, not only the inputs a channel selects. With aVdd1 =
            // 5 and aVss1 = 0, a value of 5.1 exceeds 5.05 and replaces any earlier message.
            foreach (double v in vin)
            {
                if (v > maxVolts || v < minVolts)
                {
                    err = "AIN" + count + " is outside of the limits (AVss-0.05) - (AVdd1+0.05). Please check all" +
                          " analog inputs are within this range.";
                }
                count++;
            }


            // if no error then return blank string to match expected behaviour
            // error messages will override this
            return err;
        }
    }
}
