using Xunit;

// Tests that touch the engine stand-in's static state (scene, clock, PlayerPrefs file) join this
// collection, so they never run in parallel with each other.
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection
{
}
