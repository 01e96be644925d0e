/// <summary>
/// What holds physics shapes (PhysWorld): a shape reports each of its collisions to its container.
/// </summary>
public interface PhysShapeContainer
{
	void HandleCollision(PhysShape io_collider, PhysShape io_collidee, float impactParameter);
}
