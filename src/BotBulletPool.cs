/*
 * Keeps reusable instances per prefab so bullets and hit effects are activated and deactivated
 * instead of created and destroyed. The first scene instance becomes the shared Instance, and any
 * later one destroys its GameObject. For a new prefab, GetBullet lazily builds poolSize inactive
 * copies. It then scans round-robin from the last handout for an inactive one and grows the list
 * when all are in use. Callers activate what they receive, and ReturnBullet only deactivates it,
 * which is what marks it free again.
 */
using UnityEngine;
using System.Collections.Generic;

public class BotBulletPool : MonoBehaviour
{
    public static BotBulletPool Instance;

    [Header("Pool Settings")]
    [SerializeField] private GameObject botBulletPrefab;
    [SerializeField] private Transform poolParent;
    [Tooltip("Initial pool size per bot bullet type")]
    private int poolSize = 30;

    // Object pool collections
    private Dictionary<GameObject, List<GameObject>> pooledBullets;
    /// <summary>
    /// Index where the next scan starts: one past the last instance handed out.
    /// </summary>
    private Dictionary<GameObject, int> lastCheckedIndexes;
    private bool isInitialized = false;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        InitializePool();
    }

    private void InitializePool()
    {
        pooledBullets = new Dictionary<GameObject, List<GameObject>>();
        lastCheckedIndexes = new Dictionary<GameObject, int>();
        isInitialized = true;
    }

    private void CreateNewPool(GameObject prefab)
    {
        if (poolSize <= 0)
        {
            poolSize = 30;
        }
        
        List<GameObject> newBullets = new List<GameObject>(poolSize);
        
        for (int i = 0; i < poolSize; i++)
        {
            GameObject bullet = CreateBullet(prefab);
            if (bullet != null)
            {
                newBullets.Add(bullet);
            }
        }

        pooledBullets.Add(prefab, newBullets);
        lastCheckedIndexes.Add(prefab, 0);
        Debug.Log($"Bot bullet pool created for {prefab.name} with {newBullets.Count} bullets.");
    }

    private GameObject CreateBullet(GameObject prefabToCreate)
    {
        if (prefabToCreate == null) return null;

        GameObject newBullet = Instantiate(prefabToCreate, poolParent);
        newBullet.SetActive(false);
        return newBullet;
    }

    public GameObject GetBullet(GameObject prefab)
    {
        if (prefab == null) return null;
        // Guards against a call that arrives before Awake has built the dictionaries.
        if (!isInitialized) InitializePool();
        if (!pooledBullets.ContainsKey(prefab))
        {
            CreateNewPool(prefab);
        }

        List<GameObject> bulletList = pooledBullets[prefab];
        int startIndex = lastCheckedIndexes[prefab];
        int listCount = bulletList.Count;

        for (int i = 0; i < listCount; i++)
        {
            // Example: 30 entries with start 28 check 28, 29, 0, 1 and so on; taking 29 sets the
            // next start to 0.
            int index = (startIndex + i) % listCount;
            GameObject bullet = bulletList[index];
            // Free means inactive in the hierarchy; destroyed entries are skipped.
            if (bullet != null && !bullet.activeInHierarchy)
            {
                lastCheckedIndexes[prefab] = (index + 1) % listCount;
                return bullet;
            }
        }

        GameObject newBullet = CreateBullet(prefab);
        if (newBullet != null)
        {
            bulletList.Add(newBullet);
            // Count % Count is 0, so the next scan restarts from the first entry.
            lastCheckedIndexes[prefab] = bulletList.Count % bulletList.Count; 
            return newBullet;
        }

        Debug.LogWarning("Bot bullet pool failed to create a new bullet for " + prefab.name + "!");
        return null;
    }

    public void ReturnBullet(GameObject bullet)
    {
        // Objects that are already inactive are left alone.
        if (bullet != null && bullet.activeInHierarchy)
        {
            bullet.SetActive(false);
        }
    }

    // Utility methods
    public void GetPoolStats(out int total, out int active, out int inactive)
    {
        total = 0;
        active = 0;
        inactive = 0;

        if (pooledBullets == null) return;

        foreach (var pool in pooledBullets.Values)
        {
            // total includes destroyed entries, which count as neither active nor inactive, so
            // active plus inactive can be less than total.
            total += pool.Count;
            foreach (var bullet in pool)
            {
                if (bullet == null) continue;
                
                if (bullet.activeInHierarchy)
                {
                    active++;
                }
                else
                {
                    inactive++;
                }
            }
        }
    }
}
