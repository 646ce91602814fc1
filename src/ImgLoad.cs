/*
 * Downloads an image from a URL and shows it as a sprite on the Image child, with a spinning
 * Loading object while the request runs and LoadFaild shown after a failure. LoadImage calls
 * GetTexture, which starts TryLoadImg. TryLoadImg runs GetTextureCor up to the retry count. The
 * isSuccess field is the shared flag: GetTextureCor sets it and TryLoadImg's loop reads it.
 * OnLoadSuccess and OnLoadFailded let an owner, such as UIController, react to the outcome.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

[Serializable]
public class LoadImgParam
{
    public string name;
    public string id;
}


public class ImgLoad : MonoBehaviour
{
    public GameObject Loading;
    public GameObject LoadFaild;
    public GameObject Image;
    /// <summary>
    /// Rotation speed of the spinner in degrees per second.
    /// </summary>
    public float RotateIntensity = 100;
    public string url = string.Empty;
    public Action<Sprite> OnLoadSuccess;
    public Action<string> OnLoadFailded;

    bool isSuccess;

    void Start()
    {
        Loading.SetActive(true);
        LoadFaild.SetActive(false);
        Image.SetActive(false);
    }

    void Update()
    {
        // The spinner turns only while it is visible.
        if (Loading.activeSelf)
        {
            Loading.transform.Rotate(Vector3.back * Time.deltaTime * RotateIntensity);
        }
    }

    public void LoadImage(string url)
    {
        // Resets to the loading state, so calling it again on the same object restarts the
        // display.
        Loading.SetActive(true);
        LoadFaild.SetActive(false);
        Image.SetActive(false);

        GetTexture(url,
            (texture) =>
            {
                Loading.SetActive(false);
                // Uses the whole texture, with the pivot at its centre.
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                Image.GetComponent<Image>().sprite = sprite;
                Image.SetActive(true);

                if (OnLoadSuccess != null)
                {
                    OnLoadSuccess.Invoke(sprite);
                }
            },
            (error) =>
            {
                Loading.SetActive(false);
                LoadFaild.SetActive(true);

                if (OnLoadFailded != null)
                {
                    OnLoadFailded.Invoke(error);
                }
            },
            3
        );
    }

    private void GetTexture(string url, Action<Texture2D> OnLoadSuccess = null, Action<string> OnLoadFailded = null, int Re_requestCount = 3)
    {
        try
        {
            StartCoroutine(TryLoadImg(url, OnLoadSuccess, OnLoadFailded, Re_requestCount));

        }
        catch (System.Exception e)
        {
            // Rethrows with only the message, so the original stack trace is lost.
            throw new Exception(e.Message);
        }

    }

    IEnumerator TryLoadImg(string url, Action<Texture2D> OnLoadSuccess = null, Action<string> OnLoadFailded = null, int Re_requestCount = 3)
    {
        Coroutine getTextureCor = null;
        // Cleared before the first attempt so that a success from an earlier load does not end
        // this loop early.
        isSuccess = false;

        // Each attempt waits for its request plus one second; the loop stops at the first success.
        // Only the last attempt gets the failure callback, so a failure is reported once.
        for (int i = 0; i < Re_requestCount; i++)
        {
            getTextureCor = StartCoroutine(GetTextureCor(url, OnLoadSuccess, i == Re_requestCount - 1 ? OnLoadFailded : null));

            yield return getTextureCor;

            yield return new WaitForSeconds(1);
            if (!isSuccess)
            {
                StopCoroutine(getTextureCor);
                continue;
            }

            yield break;
        }
    }

    IEnumerator GetTextureCor(string url, Action<Texture2D> OnLoadSuccess = null, Action<string> OnLoadFailded = null)
    {
        WWW www = new WWW(url);
        yield return www;

        if (www.error != null)
        {
            Debug.LogError("Request Error!!");
            if (OnLoadFailded != null)
            {
                OnLoadFailded.Invoke(www.error);
            }
            www.Dispose();

            yield break;
        }
        // The flag is set before the success callback runs, which is what the retry loop checks
        // after its one-second wait.
        isSuccess = true;
        OnLoadSuccess.Invoke(www.texture);
        www.Dispose();

        yield return (isSuccess = true);
    }
}
