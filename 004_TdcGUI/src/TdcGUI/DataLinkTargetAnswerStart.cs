namespace TdcGUI
{
    /// <summary>
    /// A started save replies with no fields; only an error reply matters.
    /// </summary>
    public class DataLinkTargetAnswerStart : DataLinkTargetAnswer
    {
    }
}
