/*
 * On the master client only, every timeTillNextUpdate seconds this rescans the scene by tag for AI
 * enemies and players, then hands idle AIs to players. Each player who is not cloaked ends up with
 * at most maxTargets non-turret AIs on it. UpdateLists must run before AssignTargets because
 * AssignTargets reads aiList and playerObjectList. For each player, aiList is re-sorted by
 * distance so the closest free AIs are assigned first. Only AIs that opt into controller targeting
 * and have no target are assigned.
 */
using UnityEngine;
using System.Collections.Generic;

public class dalvevikAIController : MonoBehaviour
{
    /// <summary>
    /// This starts at 0, so the first Update on the master assigns targets right away.
    /// </summary>
    private float timeTillNextUpdateLeft = 0.0f;
    private List<GameObject> aiList = null;
    /// <summary>
    /// These hold the per-tag results of the latest scan and are rebuilt by each UpdateLists.
    /// </summary>
    private GameObject[] enemyPlayerList = null;
    private GameObject[] pvpPlayerList = null;
    private GameObject[] allyPlayerList = null;
    private GameObject[] nopvpPlayerList = null;
    private List<GameObject> playerObjectList = null;

    // max ais to target per player
    private int maxTargets = 3;

    // update the targets in seconds
    private float timeTillNextUpdate = 5.0f;

    private void Start()
    {
        return;
    }

    private void Update()
    {
        if(dalvevikNetworkController.IsMaster() == false)
        {
            return;
        }

        // The clamp keeps the countdown between 0 and 5. For example, with 0.3 left and a 0.5
        // deltaTime, the value clamps to 0, an update runs this frame, and the countdown resets to
        // 5.
        timeTillNextUpdateLeft = Mathf.Clamp(timeTillNextUpdateLeft - Time.deltaTime, 0.0f, timeTillNextUpdate);

        if(timeTillNextUpdateLeft == 0.0f)
        {
            UpdateLists();
            AssignTargets();

            timeTillNextUpdateLeft = timeTillNextUpdate;
        }
    }

    private void UpdateLists()
    {
        // A new list is built on each scan, so AIs destroyed since the last scan are dropped here.
        aiList = new List<GameObject>();

        aiList.AddRange(GameObject.FindGameObjectsWithTag("AIEnemy"));

        // get players
        enemyPlayerList = GameObject.FindGameObjectsWithTag("EnemyPlayer");
        pvpPlayerList = GameObject.FindGameObjectsWithTag("PVPPlayer");
        allyPlayerList = GameObject.FindGameObjectsWithTag("AllyPlayer");
        nopvpPlayerList = GameObject.FindGameObjectsWithTag("NOPVPPlayer");

        playerObjectList = new List<GameObject>();

        // The order of these appends sets which players are served first. AIs taken by an earlier
        // player already have a target and are not available to later players.
        playerObjectList.AddRange(enemyPlayerList);
        playerObjectList.AddRange(pvpPlayerList);
        playerObjectList.AddRange(allyPlayerList);
        playerObjectList.AddRange(nopvpPlayerList);
        playerObjectList.AddRange(GameObject.FindGameObjectsWithTag("Team0Player"));
        playerObjectList.AddRange(GameObject.FindGameObjectsWithTag("Team1Player"));
        playerObjectList.AddRange(GameObject.FindGameObjectsWithTag("Team2Player"));
        playerObjectList.AddRange(GameObject.FindGameObjectsWithTag("Team3Player"));
        playerObjectList.AddRange(GameObject.FindGameObjectsWithTag("Team4Player"));

        // add the local player
        GameObject localPlayer = GameObject.FindGameObjectWithTag("LocalPlayer");

        // The local player is appended last, after all tagged remote players.
        if(localPlayer != null)
        {
            playerObjectList.Add(localPlayer);
        }
    }

    private void AssignTargets()
    {
        // This is null until the first UpdateLists has run.
        if(playerObjectList == null)
        {
            return;
        }
        int playerCount = playerObjectList.Count;

        for(int i = 0; i < playerCount; i++)
        {
            GameObject currentPlayer = playerObjectList[i];

            if(currentPlayer == null)
            {
                return;
            }

            // Turrets aimed at this player do not count, so they do not use up the player's
            // maxTargets slots.
            int targetingAI = TargetingObjectCount(currentPlayer);

            if(targetingAI >= maxTargets)
            {
                continue;
            }

            dalvevikInterface iface = currentPlayer.GetComponent<dalvevikInterface>();

            if(iface != null)
            {
                // Cloaked players get no new AIs, but AIs already targeting them are left alone.
                if(iface.IsCloaked())
                {
                    // cloaked
                    continue;
                }
            }

            // The current count is passed in so the loop can stop once the total reaches
            // maxTargets.
            AssignTargetsToPlayer(currentPlayer, targetingAI);
        }
    }

    private void AssignTargetsToPlayer(GameObject currentPlayer, int targetingAI)
    {
        if (currentPlayer == null) {
            return;
        }

        Vector3 pos = currentPlayer.transform.position;

        // The sort is in place and repeats for each player. For example, AIs 100 and 50 units from
        // the player end up ordered 50, then 100.
        aiList.Sort((GameObject p1, GameObject p2) =>
        {
            float firstDist = Vector3.Distance(pos, p1.transform.position);
            float secondDist = Vector3.Distance(pos, p2.transform.position);
            return firstDist.CompareTo(secondDist);
        });

        int aiTotal = aiList.Count;

        for (int j = 0; j < aiTotal; j++)
        {
            dalvevikAI aicontroller = aiList[j].GetComponent<dalvevikAI>();

            if(aicontroller == null)
            {
                continue;
            }

            if(aicontroller.useAIControllerTargeting == false)
            {
                continue;
            }

            // An AI with any target, including one just assigned to an earlier player in this
            // pass, is skipped.
            if(aicontroller.targetObject != null)
            {
                continue;
            }

            string ignorePrefix = aicontroller.GetIgnorePrefix();

            // An AI with an ignore prefix never takes a player whose object name starts with it.
            if(ignorePrefix != string.Empty)
            {
                if(currentPlayer.name.StartsWith(ignorePrefix) == true)
                {
                    // ignore this target
                    continue;
                }
            }

            // target!
            aicontroller.targetObject = currentPlayer;
            // The target is written first so that UpdateTarget works on the new object.
            aicontroller.UpdateTarget();
            // For example, a player with 1 existing attacker and maxTargets 3 gets at most 2 more
            // from this loop.
            targetingAI += 1;

            if (targetingAI >= maxTargets)
            {
                return;
            }
        }
    }

    /// <summary>
    /// This counts the AIs whose targetObject is exactly go, skipping missing controllers and
    /// turrets.
    /// </summary>
    private int TargetingObjectCount(GameObject go)
    {
        int targeting = 0;
        int aiTotal = aiList.Count;

        for(int i = 0; i < aiTotal; i++)
        {
            dalvevikAI aicontroller = aiList[i].GetComponent<dalvevikAI>();

            if(aicontroller == null)
            {
                continue;
            }

            if(aicontroller.targetObject != go)
            {
                continue;
            }

            if(aicontroller.IsTurret() == true)
            {
                continue;
            }

            targeting += 1;
        }

        return targeting;
    }
}
