using System;
using System.Xml.Linq;

namespace Util.ScpiEventManager
{
	/// <summary>
	/// Reads the events table: &lt;event id="..."&gt; holding, in order, &lt;scpi parser="..."&gt;text&lt;/scpi&gt;,
	/// &lt;param name="..." value="..."/&gt; and &lt;sub event="..."/&gt; actions.
	/// </summary>
	public static class XmlParser
	{
		public static EventHandler Extract(string path, EventHandler eventHandler)
		{
			foreach (var e in XDocument.Load(path).Root.Elements("event"))
			{
				var id = (string)e.Attribute("id");
				eventHandler.CreateEvent(id);
				foreach (var a in e.Elements())
					eventHandler.AddAction(id, a.Name.LocalName switch
					{
						"scpi" => new ActionScpi(a.Value.Trim(), (string)a.Attribute("parser") ?? ""),
						"param" => new ActionSetParameter((string)a.Attribute("name"), (string)a.Attribute("value")),
						"sub" => new ActionSubEvent((string)a.Attribute("event")),
						_ => throw new FormatException($"{path}: unknown action <{a.Name}> in event {id}")
					});
			}
			return eventHandler;
		}
	}
}
