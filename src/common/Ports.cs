/*
 * Finds Plug and Play devices for one USB vendor and product ID pair by querying WMI. It asks for
 * every Win32_PnPEntity and keeps those whose PNPDeviceID contains the formatted VID/PID text. A
 * few descriptive properties are copied into PnPEntityInfo records. No match gives null rather
 * than an empty array, so callers must null-check.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace PetWaterPowerDock.common
{
    internal class Ports
    {
        /// <summary>
        /// 通过WMI的Win32_PnPEntity查找PNPDeviceID含VID_xxxx&amp;PID_xxxx的设备，没有时返回null。
        /// </summary>
        public static PnPEntityInfo[] WhoUsbDevice(UInt16 vendorID, UInt16 productID)
        {
            // Four-digit uppercase hex, e.g. vendorID 0x00AB and productID 0x0012 give
            // "VID_00AB&PID_0012".
            string id = String.Format("VID_{0:X4}&PID_{1:X4}", vendorID, productID);
            List<PnPEntityInfo> infos = new List<PnPEntityInfo>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
            {
                foreach (ManagementBaseObject entity in searcher.Get())
                {
                    string pnpDeviceID = entity["PNPDeviceID"] as string;
                    // Substring match ignoring case, so the ID may sit anywhere in the path;
                    // entities without a PNPDeviceID are skipped.
                    if (pnpDeviceID == null || pnpDeviceID.IndexOf(id, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }
                    // A missing ClassGuid becomes Guid.Empty below instead of leaving the record
                    // without a value.
                    string classGuid = entity["ClassGuid"] as string;
                    infos.Add(new PnPEntityInfo
                    {
                        PNPDeviceID = pnpDeviceID,
                        Name = entity["Name"] as string,
                        Description = entity["Description"] as string,
                        Service = entity["Service"] as string,
                        Status = entity["Status"] as string,
                        VendorID = vendorID,
                        ProductID = productID,
                        ClassGuid = classGuid == null ? Guid.Empty : new Guid(classGuid)
                    });
                }
            }
            // Null, not an empty array, signals that no device matched.
            return infos.Count == 0 ? null : infos.ToArray();
        }
    }
}
