public partial class RemoteConfigManager
{
    /// <summary>
    /// Attributes sent with a fetch for the service's rules to match on. The game sets none.
    /// </summary>
    public struct UserAttributes { }

    public struct AppAttributes { }
}
