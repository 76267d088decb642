/*
 * One telemetry reading: group header, label, a decimal value with its unit, and a timestamp.
 */
using System;

namespace PriteTia.Models
{
    public class WaterTelemetryData
    {
        public string GroupHeader { get; set; }
        public string Label { get; set; }
        public decimal Value { get; set; }
        public string Unit { get; set; }
        public DateTime DateTime { get; set; }
    }
}
