using System;

namespace Util
{
    /// <summary>
    /// A value held by reference, so several owners share one setting.
    /// </summary>
    [Serializable]
    public class Ref<T>
    {
        public T Value { get; set; }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
