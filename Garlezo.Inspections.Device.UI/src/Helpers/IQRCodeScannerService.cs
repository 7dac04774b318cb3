/*
 * Contract for an asynchronous scan whose task yields the scanned text.
 */
using System.Threading.Tasks;

namespace Garlezo.Inspections.Device.UI.Helpers
{
    public interface IQRCodeScannerService
    {
        Task<string> ScanAsync();
    }
}
