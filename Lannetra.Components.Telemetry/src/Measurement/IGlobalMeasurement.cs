using System.Runtime.InteropServices;

namespace Lannetra.Components.Telemetry.Measurement
{
    [ComVisible(true)]
    [Guid("7B0C2E51-3D8A-4F4C-9A61-2C5E8F1D0A14")]
    public interface IGlobalMeasurement
    {
        void ServiceStatus(string serviceName);
        void ServiceStatus(string serviceName, string recordSubType);
        void SystemInfo();
    }
}
