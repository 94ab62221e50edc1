/*
 * Holds one Plug and Play device's identifiers and state in public fields, and ToString prints
 * them one per line.
 */
using System;
using System.Linq;
using System.Text;

namespace PetWaterPowerDock.common
{
    internal class PnPEntityInfo
    {
        public string PNPDeviceID;
        public string Name;
        public string Description;
        public string Service;
        public string Status;
        public UInt16 VendorID;
        public UInt16 ProductID;
        public Guid ClassGuid;

        public override string ToString()
        {
            // Lines follow field order from device ID to class GUID, each ending in a newline, and
            // a null string yields an empty line.
            StringBuilder s = new StringBuilder();
            s.Append(PNPDeviceID + "\n");
            s.Append(Name + "\n");
            s.Append(Description + "\n"); 
            s.Append(Service + "\n");
            s.Append(Status + "\n");
            // IDs print in decimal, so a value of 0x0100 appears as 256.
            s.Append(VendorID.ToString() + "\n");
            s.Append(ProductID.ToString() + "\n");
            s.Append(ClassGuid.ToString() + "\n");
            return s.ToString();
        }
    }
}
