/*
 * Merges several selected blocks into one block view. Properties are matched across blocks by
 * their name with the block-name prefix removed. A property found in only one block is passed
 * through unchanged, and matches from several blocks are wrapped in one GroupBlockProperty that
 * reads and writes all of them. Matches whose types differ are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConfigEditor
{
	internal class GroupBlockDataModel : BlockDataModel
	{
		private const string GENERIC_BLOCK_NAME = "*";

		public GroupBlockDataModel(IEnumerable<BlockDataModel> group) :
			base(string.Join(", ", group.Select(b => b.Name)))
		{
			Properties = GroupSharedProperties(GetSharedProperties(group));
		}

		private List<BlockProperty> GroupSharedProperties(List<List<BlockProperty>> sharedProperties)
		{
			var output = new List<BlockProperty>();

			foreach (var blockSharedProperties in sharedProperties)
			{
				try
				{
					output.Add(blockSharedProperties.Count == 1 ?
						blockSharedProperties.First() :
						new GroupBlockProperty(blockSharedProperties) { Name = GetGroupName(blockSharedProperties) }
						);
				}
				catch (MixedTypeException)
				{
					continue; // Skip adding the block's properties to the groups that have been mixed.
				}
			}

			return output;
		}

		private List<List<BlockProperty>> GetSharedProperties(IEnumerable<BlockDataModel> group)
		{
			var propertyMap = new Dictionary<string, List<BlockProperty>>();

			foreach (var block in group)
			{
				foreach (var property in block.Properties)
				{
					// The first BlockName.Length characters of the name are dropped: block CH1
					// with name CH1_GAIN gives the key _GAIN, so CH2_GAIN lands in the same list.
					var propertyKey = string.IsNullOrEmpty(property.BlockName) ?
						property.Name :                 // Global property.
						property.Name.Remove(0, property.BlockName.Length); // Removed the block name to map only the properties for identification.

					if (!propertyMap.ContainsKey(propertyKey))
					{
						propertyMap[propertyKey] = new List<BlockProperty>();
					}

					propertyMap[propertyKey].Add(property);
				}
			}

			return propertyMap.Values.ToList();
		}

		private string GetGroupName(IEnumerable<BlockProperty> group)
		{
			var NUM = "0123456789".ToArray();

			// Trailing digits are trimmed from each block name: CH1 and CH2 both give CH, which
			// names the group CH#_GAIN, while CH1 and ADC1 differ and give *_GAIN.
			var groupBlockNames = group.Select(b => b.BlockName.TrimEnd(NUM));
			var blockName = groupBlockNames.First();

			string groupName = GENERIC_BLOCK_NAME;

			if (groupBlockNames.All(name => name == blockName))
			{
				groupName = group.First().BlockName == blockName ?
					blockName :                    // No digits were trimmed, e.g. a global property: the name is kept as it is.
					blockName + '#';
			}
			return groupName + group.First().Name.Remove(0, group.First().BlockName.Length);
		}
	}
}
