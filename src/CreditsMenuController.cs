/*
 * Credits menu that keeps the base MenuController enabling behaviour unchanged.
 */
using UnityEngine;

public class CreditsMenuController : MenuController
{
    protected override void OnEnable()
    {
        base.OnEnable();
    }
}
