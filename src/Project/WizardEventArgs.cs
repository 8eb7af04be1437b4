using AstraSW.UI.WPF.Wizard;

namespace BuildingDesign.Project
{
    /// <summary>
    /// Carries the wizard that finished and whether it ended with a positive result.
    /// </summary>
    public class WizardEventArgs
    {
        private Wizard _wizard;
        private bool _result;

        public WizardEventArgs(Wizard wizard, bool result)
        {
            _wizard = wizard;
            _result = result;
        }

        public Wizard Wizard { get { return _wizard; } }
        public bool Result { get { return _result; } }
    }
}
