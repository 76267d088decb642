/*
 * Telemetry readings grouped under a single header for display.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    public class WaterTelemetryDisplay
    {
        public string GroupHeader { get; set; }
        public List<WaterTelemetryData> GroupData { get; set; }
    }
}
