namespace Garlezo.Inspections.Device.Domain.Enums
{
	/// <summary>
	/// The kind of room an item, note or task belongs to.
	/// </summary>
	public enum RoomType
	{
		Residential,
		Communal
	}
}
