/*
 * Holds an event's outcome: a success flag, an optional reason, every action response in order,
 * and the tagged responses by tag; Concat merges two results into a new one.
 */
using System.Collections.Generic;
using System.Linq;


namespace Util.ScpiEventManager
{
	public class EventResult
	{
		public bool Success { get; set; }
		public string Reason { get; set; }
		public Dictionary<string, string> TagResults { get; private set; }
		public List<string> ActionResponses { get;  private set; }

		public EventResult()
    {
			this.Success = true;
			this.Reason = null;
			this.TagResults = new Dictionary<string, string>();
			this.ActionResponses = new List<string>();
		}

		public void AddActionResult(string result, string tag = null)
		{
			this.ActionResponses.Add(result);
			// A repeated tag makes Dictionary.Add throw.
			if (tag != null)
				this.TagResults.Add(tag, result);
		}

		public EventResult Concat(EventResult other)
		{
			// Success is true only if both are, and Reason keeps the first non-null value; a tag
			// present in both results makes ToDictionary throw.
			return new EventResult()
			{
				Success = this.Success ? other.Success : this.Success,
				Reason = this.Reason ?? other.Reason,
				TagResults = this.TagResults.Concat(other.TagResults).ToDictionary(x => x.Key, x => x.Value),
				ActionResponses = this.ActionResponses.Concat(other.ActionResponses).ToList(),
			};
		}
	}
}
