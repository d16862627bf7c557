/*
 * Groups four output and four generator controllers, numbered 1 to 4, behind one controller.
 * Setting MainWin or IsActive, and calling UpdateLayout or ResetBindings, passes on to all eight,
 * outputs first. HandleLicensing combines their licence flags into the section box and the
 * per-generator external-trigger boxes.
 */
using System.Collections.Generic;

namespace TdcGUI
{
    public class DelayPatternGeneratorController : IBaseController
    {
        public List<OutputController> Outputs { get; private set; }
        public List<GeneratorController> Generators { get; private set; }

        private bool isActive;

        private MainWinTdc_Class mainWin;
        public MainWinTdc_Class MainWin
        {
            private get { return mainWin; }
            set
            {
                mainWin = value;
                Outputs.ForEach(channel => channel.MainWin = mainWin);
                Generators.ForEach(generator => generator.MainWin = mainWin);
            }
        }
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                Outputs.ForEach(channel => channel.IsActive = value);
                Generators.ForEach(generator => generator.IsActive = value);
            }
        }

        public DelayPatternGeneratorController()
        {
            // Init channels
            Outputs = new List<OutputController>()
            {
                new OutputController(1),
                new OutputController(2),
                new OutputController(3),
                new OutputController(4)
            };

            Generators = new List<GeneratorController>()
            {
                new GeneratorController(1),
                new GeneratorController(2),
                new GeneratorController(3),
                new GeneratorController(4)
            };

            // Set only after both lists exist, because the IsActive setter iterates them.
            IsActive = true;
        }

        public void HandleLicensing()
        {
            // Children run their own licensing before their IsLicensed flags are read below.
            Generators.ForEach(g => g.HandleLicensing());
            Outputs.ForEach(o => o.HandleLicensing());

            // The section counts as licensed only when every output and every generator is.
            var outputIsLicensed = Outputs.TrueForAll(channel => channel.IsLicensed) && Generators.TrueForAll(channel => channel.IsLicensed);
            IsLicensedHelper.SetIsLicensed(MainWin.licBox_Outputs, outputIsLicensed);

            foreach (var generator in Generators)
            {
                // While the section is unlicensed, each trigger box is marked licensed so the
                // restriction is set once; otherwise a generator with 0 available trigger sources
                // gets an unlicensed box.
                var isLicensed = !outputIsLicensed || generator.AvailableGeneratorTriggerSourceCount > 0;
                IsLicensedHelper.SetIsLicensed(MainWin.tabitem_delay_pattern_generator.FindName("licBox_GeneratorExternalTrigger" + generator.Number.ToString()) as System.Windows.DependencyObject, isLicensed);
            }
        }

        /// <summary>
        /// The IsActive setter also switches every child off during the update and back on
        /// afterwards.
        /// </summary>
        public void UpdateLayout()
        {
            IsActive = false;

            //Update Generators and Channels after interface has been built
            Outputs.ForEach(channel => channel.UpdateLayout());
            Generators.ForEach(generator => generator.UpdateLayout());

            IsActive = true;
        }

        public void ResetBindings()
        {
            Outputs.ForEach(channel => channel.ResetBindings());
            Generators.ForEach(generator => generator.ResetBindings());
        }
    }
}
