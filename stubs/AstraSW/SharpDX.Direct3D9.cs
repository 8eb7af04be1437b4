// Stand-in for SharpDX's Direct3D9 types: the few device and adapter types the program reads (no device is ever created).
using System.Collections.Generic;

namespace SharpDX.Direct3D9
{
    public class AdapterDetails
    {
        public string Description { get; set; }
        public System.Version DriverVersion { get; set; }
    }

    public class AdapterInformation
    {
        public AdapterDetails Details { get; private set; }
    }

    public class Direct3D
    {
        private readonly List<AdapterInformation> _adapters = new List<AdapterInformation>();

        public IList<AdapterInformation> Adapters
        {
            get { return _adapters; }
        }
    }

    public class Device
    {
        public Direct3D Direct3D { get; private set; }
        public long AvailableTextureMemory { get; set; }
    }
}
