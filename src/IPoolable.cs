/// <summary>
/// Objects kept by an ObjectPool. Initialize runs once when the pool creates the object; Configure
/// runs on every GetObject, before the object is activated, with the caller's parameters.
/// </summary>
public interface IPoolable
{
    void Initialize(ObjectPool pool);
    void Configure(params object[] parameters);
}
