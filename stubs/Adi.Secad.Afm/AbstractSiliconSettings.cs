// Stand-in for the ADC performance model library, not the real model: one channel's model, its
// inputs and outputs, and the runs that compute the outputs from the inputs.
namespace Adi.Secad.Afm
{
    public abstract class AbstractSiliconSettings
    {
        /// <summary>
        /// Resource paths of the real model; the stand-in reads no resource.
        /// </summary>
        public string MotifFullPath { get; set; }
        public string noiseHypermapFullPath;
        public string noiseHypermapFilename;

        /// <summary>
        /// Every run writes into these same objects, so a caller may hold them before it runs.
        /// </summary>
        public object Inputs { get; protected set; }
        public object Outputs { get; protected set; }

        /// <summary>
        /// The number of points of the frequency response that RunPassbandMinus3dbFreqAndHf fills.
        /// </summary>
        public int HfNumPoints { get; protected set; }

        /// <summary>
        /// Returns 0, or nonzero with a message when no conversion can be run.
        /// </summary>
        public abstract int RunADCConversions();
        public abstract void RunPassbandMinus3dbFreqAndHf();
        public abstract void RunTsettle();
        public abstract void RunFreqRejection();
        public abstract void RunStepResponse();
        public abstract void RunPower();
    }
}
