/*
 * Read-only pairing of a measurement condition with its speech-point curve.
 */
namespace Privevex.Noah.ActionConverters
{
    public interface ITSpeechAudiogram 
    {
        TMeasCond MeasCond { get; }
        NoahCollection<TSpeechPoint> Curve { get; }
    }
}
