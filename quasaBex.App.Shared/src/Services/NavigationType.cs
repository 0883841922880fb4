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
        SectionChange,
        /// <summary>
        /// Names used by the Shell's navigation handler: Push, Pop and Replace are Forward, Back and
        /// SectionChange; None is Unknown. DevicePop is a back move made by the device's back gesture.
        /// </summary>
        Push = Forward,
        Pop = Back,
        Replace = SectionChange,
        None = Unknown,
        DevicePop
    }
}
