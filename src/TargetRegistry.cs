/*
 * Static lists of player transforms and bots, shared across scripts.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TargetRegistry
{
    public static List<Transform> Players = new List<Transform>();
    public static List<AI_Behavior> AllBots = new List<AI_Behavior>();
}
