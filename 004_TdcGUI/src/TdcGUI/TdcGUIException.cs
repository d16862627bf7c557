/*
 * Defines an exception that carries a TdcGUIExcTag category, which defaults to EmptyTag, and puts
 * that tag in front of its text.
 */
using System;

namespace TdcGUI
{
  [Serializable]
  public class TdcGUIException : Exception
  {
    public TdcGUIException(TdcGUIExcTag tag = TdcGUIExcTag.EmptyTag)
    {
      Tag = tag;
    }

    public TdcGUIException(string message, TdcGUIExcTag tag = TdcGUIExcTag.EmptyTag)
        : base(message)
    {
      Tag = tag;
    }

    public TdcGUIException(string message, Exception inner, TdcGUIExcTag tag = TdcGUIExcTag.EmptyTag)
        : base(message, inner)
    {
      Tag = tag;
    }

    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      base.GetObjectData(info, context);
    }
    public TdcGUIExcTag Tag { get; set; }

    /// <summary>
    /// Hides Exception.ToString rather than overriding it, so only calls made through a
    /// TdcGUIException reference get the tag prefix, such as "[EmptyTag] " followed by the base
    /// text.
    /// </summary>
    public new string ToString()
    {
      return string.Format("[{0:G}] {1}", Tag, base.ToString());
    }
  }
}
