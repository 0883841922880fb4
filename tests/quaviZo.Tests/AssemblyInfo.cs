// The parts' tests start the app's Essentials and hosts, which are process-wide: they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
