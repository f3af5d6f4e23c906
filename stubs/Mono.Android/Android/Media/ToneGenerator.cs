// Stand-in for Mono.Android's Android.Media.ToneGenerator: the device's beeper; it counts the tones played.
namespace Android.Media
{
    public enum Stream
    {
        Dtmf = 8
    }

    public enum Tone
    {
        PropBeep = 24
    }

    public class ToneGenerator
    {
        public ToneGenerator(Stream stream, int volume)
        {
        }

        public static int TonesPlayed { get; private set; }

        public bool StartTone(Tone tone)
        {
            TonesPlayed++;
            return true;
        }
    }
}
