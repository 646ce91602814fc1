using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Tints this object's Image faint black while the pointer is over it, and records that Image in
/// TunnelController.Instance.pulldownChoosen.
/// </summary>
public class UIEvent : MonoBehaviour ,IPointerEnterHandler,IPointerExitHandler
{

	public Sprite sptNormal;
	public Sprite sptSeleted;
 
    private void Start()
    {

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Assigning either sprite turns the hover tint off entirely.
        if (sptNormal != null)
        {
            return;
        }

        if (sptSeleted != null)
        {
            return;
        }
        //如果前一个下拉列表不为空，
        if (TunnelController.Instance.pulldownChoosen != null)
        {
            // Clearing the previous tint first means at most one item stays highlighted.
            TunnelController.Instance.pulldownChoosen.color = new Color(0,0,0,0 );
        }

        TunnelController.Instance.pulldownChoosen = this.transform.GetComponent<Image>();
        // Alpha 55/255 is about 0.22, a faint dark overlay.
        TunnelController.Instance.pulldownChoosen.color = new Color(0, 0, 0, 55.0f/255);
    }
    //鼠标从上面移开执行
    public void OnPointerExit(PointerEventData eventData)
    {
        if (sptNormal != null)
        {
            return;
        }

        if (sptSeleted != null)
        {
            return;
        }
        // Clears the tint but leaves pulldownChoosen pointing at this Image.
        this.GetComponent<Image>().color = new Color(0, 0, 0, 0);
    }
}
