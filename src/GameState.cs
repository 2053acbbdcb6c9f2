/// <summary>
/// Round settings of the debugging strategy HUD.
/// </summary>
public class GameState
{
	public static GameState currentState = new GameState();

	public int rounds;
	public float roundTime;
}
