/*
 * Holds per-output-device float scratch buffers, each allocated at 960 samples when the state is
 * created.
 */
namespace MIROLOR.Sdk.Net.Domain.Audio;
internal class OutputDeviceState
{
    public float[] ChannelBuffer;
    public float[] MixingBuffer;
    public float[] LeftMixingBuffer;
    public float[] RightMixingBuffer;
    public float[] FetchBuffer;
    /// <summary>
    /// Initialised at its declaration rather than in the constructor, but it ends up the same
    /// 960-sample length.
    /// </summary>
    public float[] RawMixBuffer = new float[960];

    public OutputDeviceState()
    {
        ChannelBuffer = new float[960];
        MixingBuffer = new float[960];
        LeftMixingBuffer = new float[960];
        RightMixingBuffer = new float[960];
        FetchBuffer = new float[960];
    }
}
