/*
 * Singleton that loads the "Default" prefab asynchronously on Awake and parents it under
 * terrinRoot. Show first destroys the previously loaded terrain. The loaded object is kept only if
 * the tunnel scene is still active when the load finishes.
 */
using UnityEngine;
using ElneBex.Runtime;
using UnityEngine.SceneManagement;

public class TerrinManager : SingletonScript<TerrinManager> {

    public Transform terrinRoot;

    private Transform terrin;

    const string TunnelSceneName = "BIMTunnel1";


	void Awake ()
	{
	    Show();
	}
		
	
    public void Show()
    {
        if (terrin != null)
        {
            Destroy(terrin.gameObject);
        }

        XResourceManager.Instance.LoadPrefabAsync("Default", (go) =>
        {
            // The load can finish after a scene change; in that case the new object is destroyed
            // and not kept.
            if (SceneManager.GetActiveScene().name != TunnelSceneName)
            {
                Destroy(go);
                return;
            }

            go.transform.SetParent(terrinRoot);
            terrin = go.transform;
        });
    }
}
