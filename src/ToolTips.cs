/*
 * Hover tooltip for a list entry. On pointer enter, for texts of eight or more characters, it
 * fades the shared tooltip Text in over 0.3 seconds, sets its text and places it 20% of the screen
 * width to the right. On exit it fades the tooltip out. UIController assigns Go and Str.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class ToolTips : MonoBehaviour, IPointerEnterHandler,IPointerExitHandler {
   public GameObject Go { private get; set; }
    public string Str { private get; set; }

    float offsetX;
    public void OnPointerEnter(PointerEventData eventData)
    {
        offsetX = Screen.width*0.2f;
        // Texts shorter than eight characters show no tooltip, but exit still fades it out.
        if (Str.Length>=8)
        {
            Go.GetComponent<Text>().DOColor(new Color(1, 1, 1, 1), 0.3f);
            Go.GetComponent<Text>().text = Str;
            Go.GetComponent<RectTransform>().position = new Vector3(transform.position.x+ offsetX, transform.position.y,0);
        }
    }

    

    public void OnPointerExit(PointerEventData eventData)
    {
        Go.GetComponent<Text>().DOColor(new Color(1, 1, 1, 0), 0.3f);
    }
}
