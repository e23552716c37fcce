namespace Google.Play.Games.Service.Phenotype
{
    /// <summary>
    /// Holds the feature flags in force.
    /// </summary>
    public sealed class FlagsController
    {
        public FlagsController(Flags flags)
        {
            Flags = flags;
        }

        public Flags Flags { get; }
    }
}
