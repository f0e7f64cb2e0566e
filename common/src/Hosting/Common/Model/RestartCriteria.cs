namespace Hosting.Common.Model
{
    /// <summary>When the host restarts a program; the parts only create it with its defaults.</summary>
    public class RestartCriteria
    {
    }
}
