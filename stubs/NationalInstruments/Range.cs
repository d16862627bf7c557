// Stands in for NI Measurement Studio's Range<T> (a minimum and a maximum).
namespace NationalInstruments.Controls
{
    public record Range<T>(T Minimum, T Maximum)
    {
        public T GetMinimum() => Minimum;

        public T GetMaximum() => Maximum;
    }
}
