/// <summary>
/// Holds a saved game's room, player and turn details as settable properties with no logic; Turn,
/// PlayersInRoom and MaxPlayers are kept as strings.
/// </summary>
public class SavedGameInfo
{
	public string RoomName { get; set; }

	public int ActorId { get; set; }

	public string PlayerName { get; set; }

	public int PlayerAvatarId { get; set; }

	public string PlayerTalent { get; set; }

	public string Turn { get; set; }

	public string PlayersInRoom { get; set; }

	public string MaxPlayers { get; set; }

	public string FBID { get; set; }

	public bool GameEnded { get; set; }

	public bool IsPrivate { get; set; }
}
