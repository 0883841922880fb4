namespace quasaBex.App.Shared.Services
{
    /// <summary>
    /// Tells navigation callbacks how the page was reached.
    /// </summary>
    public enum NavigationType
    {
        Unknown,
        Forward,
        Back,
        /// <summary>
        /// Switching top-level sections, which is neither a forward nor a back move.
        /// </summary>
        SectionChange
    }
}
