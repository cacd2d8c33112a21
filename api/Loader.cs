namespace BRARAVEL.Api;

/// <summary>
/// A module of the platform: the host loads it, and unloads it when it stops.
/// </summary>
public abstract class Loader
{
    public abstract string Name { get; }

    public abstract Loader Load();

    public abstract void Unload();
}
