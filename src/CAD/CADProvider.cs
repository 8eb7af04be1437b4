using System.Collections.Generic;
using System.Linq;

namespace BuildingDesign.CAD
{
    /// <summary>
    /// Holds the supported CAD bridges and the one attached to a running CAD application.
    /// </summary>
    public class CADProvider
    {
        public static readonly CADProvider Instance = new CADProvider();

        private readonly List<ICADInterop> _availableInterops = new List<ICADInterop>();

        public ICollection<ICADInterop> AvailableInterops
        {
            get { return _availableInterops; }
        }

        public ICADInterop ActiveInterop { get; private set; }

        /// <summary>
        /// Attaches the first bridge whose CAD application runs; with reuseActive an already attached bridge is kept.
        /// </summary>
        public bool TryAttach(bool reuseActive)
        {
            if (ActiveInterop != null && reuseActive)
            {
                return true;
            }
            Detach();
            ActiveInterop = _availableInterops.FirstOrDefault(i => i.Attach());
            return ActiveInterop != null;
        }

        public void Detach()
        {
            if (ActiveInterop != null)
            {
                ActiveInterop.Detach();
                ActiveInterop = null;
            }
        }
    }
}
