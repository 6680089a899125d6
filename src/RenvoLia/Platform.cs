namespace RenvoLia
{
    /// <summary>
    /// The platform an asset bundle is built and served for.
    /// </summary>
    public enum Platform
    {
    }
}
