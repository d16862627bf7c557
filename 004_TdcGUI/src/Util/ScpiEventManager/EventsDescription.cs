namespace Util.ScpiEventManager
{
	/// <summary>
	/// Parameter names that the SCPI text of config/events_definition.xml uses.
	/// </summary>
	public static class EventsDescription
	{
		public const string ParamBlockNumber = "$blockNumber";
		public const string ParamValue = "$value";
	}
}
