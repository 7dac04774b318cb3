namespace Garlezo.Inspections.Device.Domain.Enums
{
	/// <summary>
	/// The kind of room an item, note or task belongs to. The screens also spell the two kinds
	/// ResidentialRoom/Personal and CommunalRoom; each spelling is the same value.
	/// </summary>
	public enum RoomType
	{
		Residential,
		Communal,
		ResidentialRoom = Residential,
		Personal = Residential,
		CommunalRoom = Communal
	}
}
