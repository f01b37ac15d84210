/*
 * Fills the empty Antennae, Chasis and Pod0 to Pod4 children of "Model" with prefab clones, using
 * the low-detail prefabs on mobile devices, and spins the pods and antennae every frame. Start
 * finds the transforms before the coroutine runs. LoadMeshes builds the antennae and chassis at
 * once and then adds one pod per frame.
 */
using UnityEngine;
using System.Collections;

public class AstraeaController : MonoBehaviour
{
    private Transform Model;
    private Transform[] pods;
    private int podCount = 5;
    private Transform transAntennae;
    private Transform transChasis;

    public GameObject antennae, chasis, pod, antennaeLow, chasisLow, podLow;
    public float podRotateSpeed = 3.0f;
    public float antennaeRotateSpeed = 40.0f;

    private bool  useLowRes = false;

	void Start ()
    {        
        Model = transform.FindChild("Model");
        transAntennae = Model.FindChild("Antennae");
        transChasis = Model.FindChild("Chasis");
        pods = new Transform[podCount];
        for(int i=0; i<podCount; i++)
        {
            pods[i] = Model.FindChild("Pod"+i);
        }

        if (dalvevikGlobalVariables.IsMobileDevice())
        {
            useLowRes = true;
        }

        StartCoroutine(LoadMeshes());
    }

    /// <summary>
    /// Clones prefab under parent and names the clone "Model". It resets local scale and rotation,
    /// and zeroes local position only when setPosition is true. The clone is left non-static, so
    /// callers mark it static afterwards where needed.
    /// </summary>
    GameObject SetupGameObject(GameObject prefab, Transform parent, bool setPosition)
    {
        GameObject go = (GameObject)GameObject.Instantiate(prefab);
        go.transform.parent = parent;
        go.transform.name = "Model";
        if(setPosition)
        {
            go.transform.localPosition = Vector3.zero;
        }
        go.transform.localScale = Vector3.one;
        go.transform.localRotation = Quaternion.identity;
        go.isStatic = false;
        return go;  
    }

    IEnumerator LoadMeshes()
    {
        Debug.Log("Astraea Load Started");
        GameObject go;        
        int i;

        if(useLowRes)
        {
            go = SetupGameObject(antennaeLow, transAntennae, true);
            // The world position is set after parenting, so it overrides the zeroed local
            // position.
            go.transform.position = new Vector3(0, -361.261f, 0);
            go = SetupGameObject(chasisLow, transChasis, true);
            go.transform.position = new Vector3(0, -361.261f, 0);
            go.isStatic = true;
        }
        else
        {
            SetupGameObject(antennae, transAntennae, true);
            go = SetupGameObject(chasis, transChasis, true);
            go.isStatic = true;
        }
        for(i = 0; i < podCount; i++)
        {
            if(useLowRes)
            {
                SetupGameObject(podLow, pods[i], true);
            }
            else
            {
                SetupGameObject(pod, pods[i], true);
            }        
            // Waits one frame after each pod, so the fifth pod appears four frames after the
            // first.
            yield return null;
        }
        
        Debug.Log("Astraea Complete");
    }

    void Update()
    {
        // At podRotateSpeed 3.0 and 60 frames per second, each frame adds 0.05 degrees. The prefab
        // clones turn with their parent transforms.
        float s = podRotateSpeed * Time.deltaTime;
        for(int i = 0; i < podCount; i++)
        {
            pods[i].Rotate(0, 0, s);
        }
        transAntennae.Rotate(0.0f, 0.0f, antennaeRotateSpeed * Time.deltaTime);
    }
}
