/*
 * Presents several same-typed properties as one: reading reports their shared value or the <MIXED>
 * tag, and writing goes to every member. The constructor throws MixedTypeException when member
 * types differ, which GroupBlockDataModel catches to drop the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Restricted;

namespace ConfigEditor
{
	internal class GroupBlockProperty : BlockProperty
	{
		private const string MIXED_VALUES_TAG = "<MIXED>";

		private readonly IEnumerable<BlockProperty> group;

		public GroupBlockProperty(IEnumerable<BlockProperty> group)
		{
			this.group = group;

			UpdateType();
			UpdateChoices();
		}

		public override string Value
		{
			get
			{
				var reference = group.First().Value;

				if (!group.All(b => b.Value == reference))
				{
					return MIXED_VALUES_TAG;
				}

				return reference;
			}

			set
			{
				group.SafeForEach(b => b.Value = value);
			}
		}


		public override string Write(Func<string, string> writter)
		{
			// Each member's reply loses its trailing whitespace, and the replies are joined by
			// newlines.
			var replies = group.Select(block => block.Write(writter).TrimEnd());

			return string.Join("\n", replies);
		}

		public override string Read(Func<string, string> reader)
		{
			var values = group.Select(block => block.Read(reader)).ToList();

			string reference = values[0];
			if (values.All(a => a == reference))
			{
				return reference;
			}

			return MIXED_VALUES_TAG;
		}

		private void UpdateType()
		{
			BlockPropertyType type = group.First().Type;

			if (!group.All(b => b.Type == type))
			{
				throw new MixedTypeException();
			}

			Type = type;
		}

		/// <summary>
		/// Choices become the union of all members' lists, e.g. A,B and B,C give A,B,C. Any member
		/// with null choices makes the result null.
		/// </summary>
		private void UpdateChoices()
		{
			var choices = group.First().Choices;

			foreach (var block in group)
			{
				if (choices == null || block.Choices == null)
				{
					choices = null;
					break;
				}
				choices = choices.Union(block.Choices).ToList();
			}

			Choices = choices;
		}

	}
}
