/*
 * Swaps the shader on the first material of the first child renderer whenever children appear.
 * Once the object has no children again it rearms itself, so the next set of children gets
 * processed.
 */
using UnityEngine;

public class ChangeShader : MonoBehaviour {

	public Shader shader
    {
        get;
        set;
    }

    bool canChange=false; // 控制是否应该设置shader
    bool isChanged=false; //记录是否替换材质
    // Update is called once per frame
    void Update () {
        //当前拥有child,子tunnel对象载入
        if (transform.childCount!=0&&!isChanged)
        {
            canChange = true;  
        }
        else if (transform.childCount == 0)
        {
            isChanged = false;
        }

        if (canChange)
        {
            AddShader(transform, shader);
            canChange = false;
        }

	}

    void AddShader(Transform  trans,Shader shader)
    {
        // Only the first Renderer found in the hierarchy and its first material are changed, and
        // isChanged is set even when the shader already matched.
        if (trans.GetComponentInChildren<Renderer>().materials[0].shader!=shader)
        {
            trans.GetComponentInChildren<Renderer>().materials[0].shader = shader;           
        }
        isChanged = true;//表示shader已经改变
    }
}
