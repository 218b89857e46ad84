/*
 * Plain settings holder: both properties store whatever they are given, unchecked.
 */
namespace GalveVel
{
    public class ConfigurationParams : IConfigurationParams
    {
        public CloudConfig CloudConfig { get; set; }

        public string Reserved { get; set; }
    }
}
