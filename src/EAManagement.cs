using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Pax.Hardware.COM
{
    /// <summary>
    /// The plug-in's start, which the host creates.
    /// </summary>
    public class EAManagement : IEAManagement
    {
        internal NeptuneConnectionDal npConnection;

        public IPrinterService PrinterService { get; }

        public EAManagement()
        {
            PrinterService = new PrinterService(this);
        }
    }
}
