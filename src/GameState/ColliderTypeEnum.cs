/// <summary>
/// Collider shape of a creep: a circle of Radius, or a box of Radius x HalfHeight.
/// </summary>
public enum ColliderTypeEnum
{
	Radius,
	Box
}
