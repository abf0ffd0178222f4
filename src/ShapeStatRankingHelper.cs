/*
 * Shows a stat rank as one to five active icons: ranks below 1 show one icon, ranks above 5 show
 * five, and 3 turns on the first three.
 */
using UnityEngine;

public class ShapeStatRankingHelper : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _statIconGameObjects;

    public void UpdateVisibleStatIconCount(int count)
    {
        if (count < 1)
        {
            count = 1;
        }

        if (count > 5)
        {
            count = 5;
        }
        
        for (int i = 0; i < 5; i++)
        {
            _statIconGameObjects[i].SetActive((i + 1) <= count);
        }
    }
}
