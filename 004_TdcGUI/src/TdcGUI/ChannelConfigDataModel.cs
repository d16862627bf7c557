/*
 * Keeps the configuration of five input channels, each an InputDataModel numbered by its position
 * in the list. SetDefaultValues and ToString pass the call on to each channel in turn.
 * GetEnabledChannels packs the enabled channels into a bit mask. ShaperAvailable raises a property
 * change notice when it is set from inside the assembly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Util;
using NationalInstruments.Restricted;

namespace TdcGUI
{
    [Serializable]
    public class ChannelConfigDataModel : Notifier
    {
        private bool shaperAvailable;

        public ChannelConfigDataModel()
        {
            Channels = new List<InputDataModel>(5);
            // The loop runs up to Capacity, so the channel count of five comes from the capacity
            // given above, and the loop index becomes each channel's number.
            for (Int32 i = 0; i < Channels.Capacity; i++)
                Channels.Add(new InputDataModel(i));

            // Set through the property so that a change notice is raised.
            ShaperAvailable = true;
        }

        public override String ToString()
        {
            var tmp = new StringBuilder();
            tmp.AppendLine("---ChannelConfig::---");
            Channels.ForEach(channel => tmp.AppendLine(channel.ToString()));
            tmp.Append("--------------------");
            return tmp.ToString();
        }

        public void SetDefaultValues()
        {
            Channels.ForEach(channel => channel.SetDefaultValues());
        }

        public Int32 GetEnabledChannels()
        {
            var enabledChannelsNumber = 0;
            // Channel i adds bit i. With channels 0 and 1 enabled the result is 1 + 2 = 3. A null
            // IsEnabled counts as disabled, because null == true is false.
            for (Int32 i = 0; i < Channels.Count; i++)
                if (Channels[i].IsEnabled == true)
                    enabledChannelsNumber = enabledChannelsNumber + (Int32)Math.Pow(2, i);
            return enabledChannelsNumber;
        }

        //========================================================================================= PROPERTIES

        public List<InputDataModel> Channels { get; set; }

        public bool ShaperAvailable
        {
            get => shaperAvailable;
            internal set { shaperAvailable = value; OnPropertyChanged(nameof(ShaperAvailable)); }
        }
    }
}
