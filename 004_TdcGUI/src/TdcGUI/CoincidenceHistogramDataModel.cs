/*
 * Extends the histogram data model with a list of coincidence definitions, each a pair of stop
 * channels with a display flag. The default constructor creates two entries and sets ChartCount to
 * match. SetDefaultValues pairs stops 1 and 2, then stops 3 and 4. Through ISerializable, the list
 * is saved and restored under the "Coincidences" key.
 */
using System;
using System.Runtime.Serialization;

namespace TdcGUI
{
   [Serializable]
   public class CoincidenceHistogramDataModel : HistogramDataModel
   {
      // here a coincidence is defined as two events happened  within a certain time of one another.

      private readonly System.Collections.Generic.List<CoincidenceDataModel> coincidences;

      public CoincidenceHistogramDataModel()
      {
         coincidences = new System.Collections.Generic.List<CoincidenceDataModel>
         {
            new CoincidenceDataModel(),
            new CoincidenceDataModel()
         };

         ChartCount = coincidences.Count;
      }

      protected CoincidenceHistogramDataModel(SerializationInfo info, StreamingContext context) :
          base(info, context)
      {
         // The key and type must match those written in GetObjectData.
         coincidences = (System.Collections.Generic.List<CoincidenceDataModel>)info.GetValue("Coincidences", typeof(System.Collections.Generic.List<CoincidenceDataModel>));
      }

      public override string ToString()
      {
         return "CoincidenceHistogramDataModel";
      }

      public override void SetDefaultValues()
      {
         base.SetDefaultValues();
         // Indexes 0 and 1 require at least two entries, which the default constructor creates.
         coincidences[0].Stop1 = 1;
         coincidences[0].Stop2 = 2;
         coincidences[0].IsDisplayed = true;
         coincidences[1].Stop1 = 3;
         coincidences[1].Stop2 = 4;
         coincidences[1].IsDisplayed = true;
      }

      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         base.GetObjectData(info, context);
         info.AddValue("Coincidences", GetCoincidences(), typeof(System.Collections.Generic.List<CoincidenceDataModel>));
      }

      public System.Collections.Generic.List<CoincidenceDataModel> GetCoincidences()
      {
         // Returns the list itself, so changes made by callers alter this model.
         return coincidences;
      }
   }
}
