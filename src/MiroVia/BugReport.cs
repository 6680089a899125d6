namespace MiroVia
{
    /// <summary>
    /// A bug report sent by email from the device.
    /// </summary>
    public class BugReport
    {
    }
}
