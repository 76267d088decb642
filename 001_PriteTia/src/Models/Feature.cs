/*
 * Models one map feature as a geometry plus descriptive properties such as address, business
 * hours, links, images, phone and wheelchair access. Every member is a public field rather than a
 * property.
 */
using System.Collections.Generic;

namespace PriteTia.Models
{
    public class FeatureAddress
    {

        public string Address;
        public int Postcode;
        public string Suburb;
    }

    public class FeatureProperties
    {
        public FeatureAddress Address;
        public string Description;
        public string BusinessHours;
        public List<ExternalLink> ExternalLinks;
        public int Id;
        public List<CoverImage> Images;
        public string Name;
        public string Phone;
        public bool WheelchairAccess;
    }

    public class Feature
    {
        public Geometry Geometry;
        public FeatureProperties Properties;
    }
}
