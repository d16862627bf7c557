/*
 * Holds two nullable stop numbers and a display flag, serialized through ISerializable under the
 * keys "Stop1", "Stop2" and "IsDisplayed". The protected constructor reads exactly the keys
 * GetObjectData writes, so renaming one breaks reading stored data.
 */
using System;
using System.Runtime.Serialization;

namespace TdcGUI
{
    [Serializable]
    public class CoincidenceDataModel : ISerializable
    {
        public int? Stop1 { get; set; }
        public int? Stop2 { get; set; }
        public bool? IsDisplayed { get; set; }

        public CoincidenceDataModel()
        {
        }

        /// <summary>
        /// GetValue throws SerializationException if a key is missing; stored nulls come back as
        /// null.
        /// </summary>
        protected CoincidenceDataModel(SerializationInfo info, StreamingContext streamingContext)
        {
            Stop1 = (int?)info.GetValue("Stop1", typeof(int?));
            Stop2 = (int?)info.GetValue("Stop2", typeof(int?));
            IsDisplayed = (bool?)info.GetValue("IsDisplayed", typeof(bool?));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Stop1", Stop1, typeof(int?));
            info.AddValue("Stop2", Stop2, typeof(int?));
            info.AddValue("IsDisplayed", IsDisplayed, typeof(bool?));
        }
    }
}
