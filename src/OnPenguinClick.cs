/*
 * Clicking stores PenguinValue as the shared penguin type, then runs UI action 14.
 */
using UnityEngine;

public class OnPenguinClick : MonoBehaviour
{
    public int PenguinValue;
    public UIScript m_UIScript;

    void OnMouseDown()
    {
        MainScript.PenguinType = PenguinValue;
        m_UIScript.ButtonAction(14);
    }
}
