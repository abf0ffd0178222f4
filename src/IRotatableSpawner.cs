/// <summary>
/// A spawner a MultiSpawnerController can turn toward a fire angle.
/// </summary>
public interface IRotatableSpawner
{
    void SmoothlyRotateToTargetMultiSpawnerAccess(MultiSpawnerController multiSpawnerController, float targetFireAngle);
}
