/*
 * Deactivates whichever GameObject is passed in.
 */
using UnityEngine;

public class UIBind : MonoBehaviour {
    public void Hide(GameObject go)
    {
        go.SetActive(false);
    }
}
