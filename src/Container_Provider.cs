/// <summary>
/// Anything that exposes a container of items: a rendered item or a container spawner.
/// </summary>
public interface Container_Provider
{
    ItemContainer container { get; }
}
