/*
 * Menu whose confirm button closes the application through Application.Quit.
 */
using UnityEngine;

public class ConfirmExitMenuController : MenuController
{
    public void ConfirmExitButtonClicked()
    {
        Application.Quit();
    }
}
