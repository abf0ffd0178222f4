using UnityEngine;

/// <summary>
/// Colours for a player's ranking on the HUD: gold, silver and bronze for the first three places.
/// </summary>
public static class RankingColors
{
    public static readonly Color Gold = new Color(1f, 0.84f, 0f);
    public static readonly Color Silver = new Color(0.75f, 0.75f, 0.75f);
    public static readonly Color Bronze = new Color(0.8f, 0.5f, 0.2f);
    /// <summary>
    /// Default covers every rank other than 1 to 3, including 0 and negative ranks.
    /// </summary>
    public static readonly Color Default = new Color(14f / 255f, 0f, 1f);

    // Get color for any rank (1, 2, 3, or default)
    public static Color GetColorForRank(int rank)
    {
        return rank switch
        {
            1 => Gold,
            2 => Silver,
            3 => Bronze,
            _ => Default
        };
    }

}
