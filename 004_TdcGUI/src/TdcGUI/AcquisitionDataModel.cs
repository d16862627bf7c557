/*
 * Holds the acquisition settings: a time value and three boolean switches, each switch wrapped in
 * a Ref holder that other code can share. The constructor only allocates the holders.
 * SetDefaultValues gives them their working values, and ToString prints them as a text block.
 * IsHiresAvailableOnStart can only be set inside the assembly, and neither of those two methods
 * touches it.
 */
using System;
using System.Text;
using Util;

namespace TdcGUI
{
    [Serializable]
    public class AcquisitionDataModel : Notifier
    {
        public AcquisitionDataModel()
        {
            AcquisitionTime = new TimeDouble();
            Clear = new Ref<bool>();
            Beep = new Ref<bool>();
            Stop = new Ref<bool>();
        }

        public void SetDefaultValues()
        {
            // The default acquisition time is one second. The third argument is picoseconds, as in
            // the other SetTime calls in these models.
            AcquisitionTime.SetTime(1, TimeUnit.Sec, TimeUnit.PicoSec);
            Clear.Value         = true;
            Beep.Value          = false;
            Stop.Value          = true;
        }

        public override String ToString()
        {
            var tmp = new StringBuilder();

            tmp.AppendLine("---Acquisition::---");
            tmp.AppendLine($"[AcquisitionTime: {AcquisitionTime}]");
            tmp.AppendLine($"[Clear: {UtilFunctions.NullableObjToString(Clear)}]");
            tmp.AppendLine($"[Beep: {UtilFunctions.NullableObjToString(Beep)}]");
            tmp.AppendLine($"[Stop: {UtilFunctions.NullableObjToString(Stop)}]");
            tmp.Append("-------------------");
            return tmp.ToString();
        }

        //========================================================================================= PROPERTIES

        public TimeDouble AcquisitionTime { get; set; }
        public Ref<Boolean> Clear { get; set; }
        public Ref<Boolean> Beep { get; set; }
        public Ref<Boolean> Stop { get; set; }
        public Boolean IsHiresAvailableOnStart { get; internal set; }
    }
}
