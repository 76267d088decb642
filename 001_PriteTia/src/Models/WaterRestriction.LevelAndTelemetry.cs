/*
 * Adds the restriction level, sprinkler days, telemetry and external links to the partial
 * WaterRestriction class.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    public partial class WaterRestriction
    {
        public string RestrictionLevel { get; set; }
        public string SprinklerDays { get; set; }
        public WaterTelemetry WaterTelemetry { get; set; }
        public List<ExternalLink> ExternalLinks { get; set; }
    }
}
