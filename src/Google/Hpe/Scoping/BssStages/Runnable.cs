namespace Google.Hpe.Scoping.BssStages
{
    /// <summary>
    /// Marks a module that the program starts once it is ready to run.
    /// </summary>
    public sealed class Runnable
    {
    }
}
