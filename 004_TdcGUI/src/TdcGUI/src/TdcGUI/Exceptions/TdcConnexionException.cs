/*
 * Exception for connection failures whose two constructors, with or without a message, both pass
 * EmptyTag to TdcGUIException.
 */
namespace TdcGUI.src.TdcGUI.Exceptions
{
    public class TdcConnexionException : TdcGUIException
    {

        public TdcConnexionException() : base(TdcGUIExcTag.EmptyTag)
        { }

        public TdcConnexionException(string message) : base(message, TdcGUIExcTag.EmptyTag)
        { }
    }
}
