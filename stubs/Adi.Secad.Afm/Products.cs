// Stand-in for the ADC performance model library, not the real model: the parts it is created for.
namespace Adi.Secad.Afm
{
    public enum Products
    {
        AD7175_2,
        AD7175_8,
        AD7172_2,
        AD7172_4,
        AD7177_2,
        AD7176_2,
        AD7173_8
    }
}
