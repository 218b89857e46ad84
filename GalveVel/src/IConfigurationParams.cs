namespace GalveVel
{
    /// <summary>
    /// Settings handed to the SDK when it starts.
    /// </summary>
    public interface IConfigurationParams
    {
        CloudConfig CloudConfig { get; set; }

        string Reserved { get; set; }
    }
}
