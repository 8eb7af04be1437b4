/*
 * Carries a wizard and a boolean result as one object; both are set in the constructor and exposed
 * read-only.
 */
using AstraSW.UI.WPF.Wizard;

namespace BuildingDesign.Project
{
    public class WizardEventArgs
    {
        private AstraSW.UI.WPF.Wizard.Wizard _wizard;
        private bool _result;

        public WizardEventArgs(AstraSW.UI.WPF.Wizard.Wizard wizard, bool result)
        {
            _wizard = wizard;
            _result = result;
        }

        public AstraSW.UI.WPF.Wizard.Wizard Wizard { get { return _wizard; } }
        public bool Result { get { return _result; } }
    }
}
