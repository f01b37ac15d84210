/*
 * Spawns a field of asteroid prefabs once, one per frame from a coroutine, either at random
 * non-overlapping spots on a shell around the origin or at fixed values read from a flat float
 * array, nine values per asteroid. Each prefab instance's first child is renamed, tagged
 * "Asteroid" and moved into a container that survives scene loads, and the instance root is then
 * destroyed. The placement check scans tagged objects, so every asteroid already placed pushes
 * later random ones apart. For random fields the coroutine also builds a text log of each asteroid
 * in the same nine-value order as the array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SceneAsteroids : MonoBehaviour
{
	public GameObject[] asteroidObjs;
	/// <summary>
	/// Count used for random placement; it is replaced by floats.Length / 9 when preset values
	/// exist.
	/// </summary>
	private int asteroidCount = 30;
    /// <summary>
    /// Random spawn radius bounds; Random.Range on ints excludes the top, so first draws land 5000
    /// to 9999 units from the origin.
    /// </summary>
    private int distanceBottom = 5000;
    private int distanceTop = 10000;
    /// <summary>
    /// These ints go to Random.Range(int, int), so random scales are whole numbers from 5 up to 7,
    /// and the top value is never picked.
    /// </summary>
    public int scaleBottom = 5;
    public int scaleTop = 8;
    /// <summary>
    /// Preset layout, nine values per asteroid: prefab index, position x, y, z, rotation x, y, z,
    /// w, and scale. Null means random placement.
    /// </summary>
    private float[] floats;
    private string containerName = "AsteroidFieldMini";
    /// <summary>
    /// Collects the logged layout text across the whole loop.
    /// </summary>
    private string asteroidMaker = string.Empty;
	public bool ignoreCollisionsSetup = false;
    /// <summary>
    /// Creation starts only when this is false; Awake and Update set it back to true before
    /// starting the coroutine.
    /// </summary>
    private bool asteroidsCreated = true;

    /// <summary>
    /// Draws points inside the unit sphere and retries until each of x, y and z has magnitude at
    /// least 0.1, so the result never lies close to any coordinate plane.
    /// </summary>
    private Vector3 UnitSpherePlus()
	{
		bool notOnXFlag = false;
		Vector3 rand = Vector3.one;
		while(!notOnXFlag)
		{
			notOnXFlag = true;
			rand = Random.insideUnitSphere;
			if(Mathf.Abs(rand.x) < .1f)
			{
				notOnXFlag = false;
			}
			if(Mathf.Abs(rand.y) < .1f)
			{
				notOnXFlag = false;
			}
			if(Mathf.Abs(rand.z) < .1f)
			{
				notOnXFlag = false;
			}
		}
		return rand;
	}

	IEnumerator CreateAsteroids()
	{
        Debug.Log("Asteroids Start");
		bool useAsteroidMaker = false;

        // Retry positions are doubled, so an asteroid that collided moves out to 10000 to 19998
        // units.
        Vector3 distanceScaleVector = new Vector3(2f, 2f, 2f);
        if (floats != null)
        {
            useAsteroidMaker = true;
            // Integer division drops a partial trailing group: 20 floats give 2 asteroids.
            asteroidCount = floats.Length / 9;
        }
        GameObject asteroidContainer = new GameObject(containerName);
        DontDestroyOnLoad(asteroidContainer);

        for (int i = 0; i < asteroidCount; i++)
        {
            int which = Random.Range(0, asteroidObjs.Length);
            Vector3 p = (Random.onUnitSphere * Random.Range(distanceBottom, distanceTop));
            Quaternion r = Random.rotation;
            float scale = Random.Range(scaleBottom, scaleTop);
            if (useAsteroidMaker)
            {
                // The stored prefab index must fall within asteroidObjs.
                which = (int)floats[i * 9];
                p.x = floats[(i * 9) + 1];
                p.y = floats[(i * 9) + 2];
                p.z = floats[(i * 9) + 3];
                r.x = floats[(i * 9) + 4];
                r.y = floats[(i * 9) + 5];
                r.z = floats[(i * 9) + 6];
                r.w = floats[(i * 9) + 7];
                // Truncated toward zero, so a stored 6.8 gives scale 6.
                scale = (int)floats[(i * 9) + 8];
            }
            else
            {
                // Redraws until the spot clears every tagged asteroid; the first draw isn't
                // doubled but every retry is.
                while (IsNearOtherAsteroid(p, scale))
                {
                    p = (Random.onUnitSphere * Random.Range(distanceBottom, distanceTop));
                    p.Scale(distanceScaleVector);
                }
            }
            GameObject CurrentAsteroid = (GameObject)Instantiate(asteroidObjs[which], p, r);
            string asteroidName = string.Empty;
            // Zero-pads to three digits: 7 gives Asteroid-007, 42 gives Asteroid-042, 150 gives
            // Asteroid-150.
            if (i < 10)
            {
                asteroidName = "Asteroid-00" + i.ToString();
            }
            else if (i < 100)
            {
                asteroidName = "Asteroid-0" + i.ToString();
            }
            else
            {
                asteroidName = "Asteroid-" + i.ToString();
            }
            CurrentAsteroid.name = asteroidName;
            CurrentAsteroid.tag = "Asteroid";
            CurrentAsteroid.isStatic = true;
            Vector3 s = new Vector3(scale, scale, scale);
            CurrentAsteroid.transform.localScale = s;
            string xs = which.ToString();
            // Rewrites "(1.25, 2, 3)" as "1.25f, 2f, 3f" so the log reads as float literals.
            string ps = p.ToString("R").Replace("(", string.Empty).Replace(")", "f").Replace(",", "f,");
            string rs = r.ToString("R").Replace("(", string.Empty).Replace(")", "f").Replace(",", "f,");
            string ss = scale.ToString();
            // The comma separator goes before every entry except the first.
            if (asteroidMaker != string.Empty)
            {
                asteroidMaker += ",";
            }
            asteroidMaker += xs + "," + ps + "," + rs + "," + ss + "f";
            // Breaks the log line after entries 0, 10, 20 and so on, so the first line holds one
            // entry and each later line ten.
            if (i % 10 == 0)
            {
                asteroidMaker += "\n";
            }
            CurrentAsteroid.transform.parent = asteroidContainer.transform;

            // The prefab needs at least two children, or GetChild(1) throws.
            Transform childTransformOne = CurrentAsteroid.transform.GetChild(0);
            Transform childTransformTwo = CurrentAsteroid.transform.GetChild(1);
            childTransformOne.name = asteroidName;
            childTransformOne.tag = "Asteroid";
            childTransformOne.gameObject.isStatic = false;
            // Reparenting child 0 before the root is destroyed is what keeps it; the root and its
            // remaining children are removed.
            childTransformOne.parent = asteroidContainer.transform;

            Destroy(CurrentAsteroid);
            // One asteroid per frame; the yield also lets the deferred Destroy finish, so the
            // tagged root is gone before the next placement search.
            yield return null;
        }
        asteroidContainer.isStatic = true;
        Debug.Log("Asteroids Complete");
        if (floats == null)
        {
            // Only random layouts are logged, in the nine-value order that floats is read in.
            Debug.Log(asteroidMaker);
        }
        yield return null;
    }

    public bool IsNearOtherAsteroid(Vector3 pos, float scale)
    {
        // Each asteroid's scale times 12 acts as its radius, and two are near when their centres
        // are closer than the sum. Example: scale 5 (60) next to localScale.x 8 (96) counts as
        // near below a distance of 156.
        float astAsScale = 12f;
        float s = scale * astAsScale;

        GameObject[] gos = GameObject.FindGameObjectsWithTag("Asteroid");
        foreach (GameObject go in gos)
        {
            float d = Vector3.Distance(go.transform.position, pos);
            float scaleGo = go.transform.localScale.x * astAsScale;
            float sumScale = s + scaleGo;
            Debug.Log(sumScale.ToString() + " " + d.ToString());
            // if distance is less than sum scale
            if (d < sumScale)
            {
                // Stops at the first overlap found.
                return true;
            }
        }
        return false;
    }
	
	void ChildGuidance()
	{
		// For indices 0 to 99, each object named as its asteroid plus "_guide" is parented under
		// that asteroid; both objects must exist or the .transform access throws.
		for(int i=0; i<100; i++)
		{
			string objName = string.Empty;
			if(i < 10)
			{
				objName = "Asteroid-00" + i.ToString();
			}
			else if(i < 100)
			{
				objName = "Asteroid-0" + i.ToString();
			}
			else
			{
				objName = "Asteroid-" + i.ToString();
			}
			Transform tChild = GameObject.Find(objName).transform;
			Transform tGuidance = GameObject.Find(objName + "_guide").transform;
			tGuidance.transform.parent = tChild;
		}
	}

	void IgnoreCollisions()
	{
		GameObject goAF = GameObject.Find("Asteroid Field");
		if(goAF == null)
		{
			return;
		}
		Transform tAF = goAF.transform;
		int childCount = tAF.childCount;
		// Pairs children in order, 0 with 1, 2 with 3 and so on; with 7 children half is 3 and
		// child 6 stays unpaired.
		int half = (int)(childCount/2f);
		for(int i=0; i<half; i++)
		{
			Transform child1 = tAF.GetChild(i*2);
			Transform child2 = tAF.GetChild((i*2)+1);
			// Both children of each pair need a MeshCollider.
			MeshCollider c1 = child1.GetComponent<MeshCollider>();
			MeshCollider c2 = child2.GetComponent<MeshCollider>();
			Physics.IgnoreCollision(c1, c2);
			Physics.IgnoreCollision(c2, c1);
		}
		ignoreCollisionsSetup = true;
	}

	void Awake()
	{
        if (!asteroidsCreated)
        {
            // Set before starting so a later frame can't launch a second coroutine.
            asteroidsCreated = true;
            StartCoroutine(CreateAsteroids());
        }
	}

    void Update()
    {

        if (!asteroidsCreated)
        {
            asteroidsCreated = true;
            StartCoroutine(CreateAsteroids());
        }
    }
}
