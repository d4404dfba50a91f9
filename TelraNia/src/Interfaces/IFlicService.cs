/*
 * Scans for buttons and manages them by their address string: listing them, looking one up,
 * disconnecting it and renaming it. Renaming returns the resulting TAFlicButton.
 */
using System.Collections.Generic;
using TelraNia.Models.Flic;

namespace TelraNia.Interfaces
{
    public interface IFlicService
    {
        void ScanForButtons();
        void StopScan();
        IEnumerable<TAFlicButton> GetButtons();
        TAFlicButton GetButton(string buttonAddress);
        void DisconnectButton(string buttonAddress);
        TAFlicButton SetName(string buttonAddress, string newName);

    }
}
