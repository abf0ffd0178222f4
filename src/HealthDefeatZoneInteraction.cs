/// <summary>
/// OneOptionForBeingDefeated: a defeat zone is one way to be defeated besides damage.
/// OnlyOptionForBeingDefeated: only a defeat zone defeats it; direct damage is ignored.
/// NoImpact: defeat zones are ignored.
/// </summary>
public enum HealthDefeatZoneInteraction
{
    OneOptionForBeingDefeated,
    OnlyOptionForBeingDefeated,
    NoImpact,
}
