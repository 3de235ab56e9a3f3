/*
 * Collects every reported hit in a list, stamped with the time since level load, until Reset
 * clears it. The camera reads the list each frame to spot killing blows, and game flow resets it
 * at match start and between rounds.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageController : Singleton<DamageController>
{
    public DamageController ()
    {
        hits = new List<Hit>();
    }

    public List<Hit> hits {get;private set;}

    public void ReportDamage(Player player, Vector3 worldPosition, int points, bool killingBlow)
    {
        Hit item = new Hit();
        item.affectedPlayer = player;
        item.worldPosition = worldPosition;
        item.points = points;
        item.time = Time.timeSinceLevelLoad;
        item.isKillingBlow = killingBlow;
        hits.Add(item);
    }

    public void Reset()
    {
        hits.Clear();
    }

    public struct Hit
    {
        public Player affectedPlayer;
        public Vector3 worldPosition;
        public int points;
        public float time;
        public bool isKillingBlow;
    }
}
