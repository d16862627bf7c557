using System;
using System.Collections.Generic;
using System.Text;

namespace TdcGUI
{
    /// <summary>
    /// Class that collect all the data regarding the Delay / Pattern Generator instrument.
    /// </summary>
    [Serializable]
    public class DelayPatternGeneratorDataModel
    {

        public DelayPatternGeneratorDataModel()
        {
            // Always exactly four outputs; OutputDataModel rejects numbers outside 0..3.
            Outputs = new List<OutputDataModel>()
            {
                new OutputDataModel(0), new OutputDataModel(1), new OutputDataModel(2), new OutputDataModel(3)
            };

            // The generators are created once here, and the list below holds the same instances,
            // so a change made through either one is seen by both.
            SourceGenerators = new Dictionary<OutputSource, GeneratorDataModel>()
            {
                {OutputSource.Generator1, new GeneratorDataModel(1)},
                {OutputSource.Generator2, new GeneratorDataModel(2)},
                {OutputSource.Generator3, new GeneratorDataModel(3)},
                {OutputSource.Generator4, new GeneratorDataModel(4)}
            };

            // Order matches Generator1..4, so Generators[i] is the generator with number i + 1.
            Generators = new List<GeneratorDataModel>()
            {
                SourceGenerators[OutputSource.Generator1],
                SourceGenerators[OutputSource.Generator2],
                SourceGenerators[OutputSource.Generator3],
                SourceGenerators[OutputSource.Generator4]
            };
        }

        /// <summary>
        /// Gets the <see cref="OutputDataModel"/>  L_ist of Delay/Pattern
        /// <param name="Outputs">List of the <see cref="OutputDataModel"/>.</param>
        /// </summary>
        public List<OutputDataModel> Outputs { get; }

        /// <summary>
        /// Gets the _list of Delay/Pattern
        /// <param name="Generators">List of the <see cref="GeneratorDataModel"/>.</param>
        /// </summary>
        public List<GeneratorDataModel> Generators { get; }

        public Dictionary<OutputSource, GeneratorDataModel> SourceGenerators { get; }

        /// <summary>
        /// Write the data of this class in a string. <br/>
        /// Mainly used for <see cref="Logger"/>.
        /// </summary>
        /// <returns>A string formatted with all the data of this class.</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("---Delay / Pattern Generator Config::---");
            Outputs.ForEach(output => builder.AppendLine(output.ToString()));
            builder.Append("--------------------");

            return builder.ToString();
        }

        /// <summary>
        /// Set the default values that could be used in software. <br/>
        /// This method is needed to no pass <c>nulls</c> to the WG and so to avoid crashes.
        /// </summary>
        public void SetDefaultValues()
        {
            // Outputs are reset before generators; neither reset depends on the other.
            Outputs.ForEach(o => o.SetDefaultValues());
            Generators.ForEach(g => g.SetDefaultValues());
        }

        /// <summary>
        /// Read the number of chanel enabled and calculates the number that has to sent in the wg command to.
        /// </summary>
        /// <returns>int Value of enabled outputs  </returns>
        public int GetEnabledOutputs()
        {
            int enabledOutputsMask = 0;
            for (int i = 0; i < Outputs.Count; i++)
            {
                // A null IsEnabled counts as disabled.
                if (Outputs[i].IsEnabled == true)
                {
                    // Output i sets bit i; for example, outputs 0 and 1 enabled give 1 + 2 = 3,
                    // and all four give 15.
                    enabledOutputsMask += (int) Math.Pow(2, i);
                }
            }

            return enabledOutputsMask;
        }
    }
}
