/*
 * Names the ten equalizer bands in index order; Count equals ten, the band total.
 */
namespace DevicePresetsController
{
    public enum EQBands
    {
        EQ31Hz = 0,
        EQ62Hz,
        EQ125Hz,
        EQ250Hz,
        EQ500Hz,
        EQ1kHz,
		EQ2kHz,
        EQ4kHz,
        EQ8kHz,
		EQ16kHz,
        Count
    }
}
