/*
 * Contract for a component that pushes and pulls all of its state and names its commands as
 * strings. It receives an ScpiEventManager event handler through a write-only property.
 */
using System;
using Util;

namespace TdcGUI
{
    public interface IBaseTransceiver
    {
        bool               IsActive                 { set; }
        bool               CommandsAreLicensed      { get; set; }

        void               PushAll();
        void               PullAll();

        Util.ScpiEventManager.EventHandler EventHandler  { set; }

        string[]           GetInvolvedCommands();
    }
}
