/// <summary>
/// Who a power-up affects: its user, one opponent, all opponents or everyone.
/// </summary>
public enum PowerUpTarget
{
    Self,
    OneOpponent,
    AllOpponents,
    Everyone,
}
