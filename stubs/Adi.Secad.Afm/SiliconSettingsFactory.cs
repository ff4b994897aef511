// Stand-in for the ADC performance model library, not the real model: creates a part's model.
using Adi.Secad.Afm.Ad717x;

namespace Adi.Secad.Afm
{
    public static class SiliconSettingsFactory
    {
        public static AbstractSiliconSettings createSiliconSettings(Products product)
        {
            return new Ad717xSiliconSettings(product) { noiseHypermapFilename = product + "_NoiseHypermap.bin" };
        }
    }
}
