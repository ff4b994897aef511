// Stand-in for the ADC performance model library, not the real model: one channel's settings.
namespace Adi.Secad.Afm.Ad717x
{
    public class UserInputs
    {
        // channel
        public bool channel;
        public int numberOfChannelsEnabled;
        public bool singleOrMultiChannel;
        public bool showNamesInTimingDiagram;
        public bool allInputsChecked;

        // interface and mode
        public bool continuousReadEnable;
        public int dataWordLength;
        public int crcMode;
        public bool dataPlusStatusEnable;
        public bool singleOrContinuousConv;
        public bool zeroLatencyEnable;

        // clocks [Hz] and supplies [V]
        public int mClkSelect;
        public double mClk;
        public double sClk;
        public double aVdd1;
        public double aVdd2;
        public double aVss1;
        public double dVdd1;

        // setup: filter, reference and buffers
        public bool sinc3MapEnable;
        public int fs;
        public int odrCase;
        public int sincOrder;
        public bool firFilterEnable;
        public int firFilterSelect;
        public bool biPolarEnable;
        public int referenceSelect;
        public bool internalRefEnable;
        public double vRefPos;
        public double vRefNeg;
        public bool ainPosBufferEnable;
        public bool ainNegBufferEnable;
        public bool vRefPosBufferEnable;
        public bool vRefNegBufferEnable;

        // analog inputs [V]
        public double ainPos;
        public double ainNeg;
        public bool tempSensorEnable;

        // runs
        public int numSamples;
        public double rejectionFreq1;
        public double rejectionFreq2;
        public double bandwidthForRejectionFreqs;
        public double vStartOfStep;
        public double vEndOfStep;
        public double percentageTimeOfStep;
    }
}
