/*
 * Shows a dialog whose Text children receive the given strings in hierarchy order and whose first
 * Button invokes a confirm callback. By default the constructor clones the dialog prefab under
 * root; with AsynLoad it reparents the given object itself and centres its anchored position.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageBox
{

    public delegate void Confirm();

    private GameObject Dialog;

    private Confirm confirm;

    private String[] Str;

    private Transform Root;

    Button ConfirmBtn;
 
    public MessageBox(GameObject dialog, Button confirmBtn, Transform root, String[] titleStr = null, Confirm confirmCallBack = null,bool AsynLoad=false)
    {
        Dialog = dialog;
        Str = titleStr; 
        confirm = confirmCallBack;
        Root = root;
        ConfirmBtn = confirmBtn;
        if (AsynLoad==false)
        {
            Show();
        }
        else
        {
            AsynShow();
        }
    }

    private void Show()
    {
        Dialog = UnityEngine.Object.Instantiate(Dialog,Root);
        Dialog.SetActive(true);
        Dialog.GetComponentInChildren<Button>().onClick.AddListener(Sure);
        Text[] texts = Dialog.GetComponentsInChildren<Text>();
        for (int i = 0; i < texts.Length; i++)
        {
            // Text components beyond the number of supplied strings keep their existing text.
            if (i >= Str.Length) { return; }
            texts[i].text = Str[i];
        }
    }

    private void AsynShow()
    {
        Dialog.transform.SetParent(Root);
        (Dialog.transform as RectTransform).anchoredPosition = Vector3.zero;
        Dialog.GetComponentInChildren<Button>().onClick.AddListener(Sure);
        Text[] texts = Dialog.GetComponentsInChildren<Text>();
        for (int i = 0; i < texts.Length; i++)
        {
            if (i >= Str.Length) { return; }
            texts[i].text = Str[i];
        }
    }

    /// <summary>
    /// The dialog is destroyed only after a callback runs; with no callback, clicking the button
    /// leaves it open.
    /// </summary>
    public void Sure()
    {
        if (confirm != null)
        {
            confirm();
            GameObject.Destroy(Dialog);        
        }
    }


   
}
