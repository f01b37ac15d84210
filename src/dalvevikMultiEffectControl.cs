/*
 * Runs one of two actions when the effect switches on: it either forwards a configured data string
 * through the parent interface, or spawns a copy of a prefab at the current mount and hands the
 * copy the parent interface and range. A non-empty dataTosend takes priority, and in that case
 * nothing is spawned. Switching the effect off only runs the base behaviour.
 */
using UnityEngine;

public class dalvevikMultiEffectControl : dalvevikShipComponent
{

    public GameObject multiEffectResource;
    /// <summary>
    /// When this is non-empty, EffectOn sends it through parentInterface and returns before any
    /// prefab is spawned.
    /// </summary>
    public string dataTosend = string.Empty;

    public override void Initialize()
    {
        // LoadBasics runs before the initialized flag is set.
        LoadBasics();
        initialized = true;
    }

    public override void HandleUpdate()
    {
        base.HandleUpdate();

        if (effectTimeLeft > 0) {

        }
    }

    public override void EffectOn()
    {
        base.EffectOn();
        if (dataTosend != string.Empty){
            parentInterface.SendData(dataTosend);
            return;
        }

        // With no prefab and no data string, switching on does nothing beyond the base behaviour.
        if (multiEffectResource == null)
        {
            return;
        }

        GameObject multiEffectObject = (GameObject)GameObject.Instantiate(multiEffectResource,currentMountTransform.position,currentMountTransform.rotation);
        dalvevikMultiEffect multiEffectScript = multiEffectObject.GetComponent<dalvevikMultiEffect>();
        if(multiEffectScript == null){
            return;
        }

        // A spawned object with no dalvevikMultiEffect script stays in the scene without an owner
        // or range.
        multiEffectScript.SetMultiEffect(parentInterface,range);
    }

    public override void EffectOff()
    {
        base.EffectOff();

    }

}
