// Stands in for NI Measurement Studio's Sample<TIndex, TValue> (one chart point).
namespace NationalInstruments.Controls.Data
{
    public struct Sample<TIndex, TValue>
    {
        public Sample(TIndex index, TValue value)
        {
            Index = index;
            Value = value;
        }

        public TIndex Index { get; }

        public TValue Value { get; }
    }
}
