/*
 * Wrapper around a list of water telemetry readings.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    public class WaterTelemetry
    {
        public List<WaterTelemetryData> Data { get; set; }
    }
}
