namespace HardwareLibrary.mivoNoConfig
{
    /// <summary>
    /// The configuration web service's client: eiserver's BRITETECConfigServer under the name the
    /// EI server uses (its URL is eiserver's setting).
    /// </summary>
    public class BRITETECConfigServer : eiserver.mivonoconfig.BRITETECConfigServer
    {
    }
}
