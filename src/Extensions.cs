using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class Extensions
{
    // Recycled instances by prefab, and the prefab of each spawned instance.
    private static Dictionary<GameObject, List<GameObject>> pooled = new Dictionary<GameObject, List<GameObject>>();
    private static Dictionary<GameObject, GameObject> spawned = new Dictionary<GameObject, GameObject>();

    /// <summary>
    /// Reuses a recycled instance of the prefab, or instantiates a new one.
    /// </summary>
    public static T Spawn<T>(this T prefab) where T : Component
    {
        List<GameObject> list;
        if (pooled.TryGetValue(prefab.gameObject, out list) && list.Count > 0)
        {
            var obj = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            obj.SetActive(true);
            return obj.GetComponent<T>();
        }

        var clone = Object.Instantiate(prefab);
        spawned[clone.gameObject] = prefab.gameObject;
        return clone;
    }

    /// <summary>
    /// Deactivates a spawned instance and keeps it for the next Spawn; anything else is destroyed.
    /// </summary>
    public static void Recycle(this GameObject obj)
    {
        GameObject prefab;
        if (spawned.TryGetValue(obj, out prefab))
        {
            obj.SetActive(false);
            if (!pooled.ContainsKey(prefab))
            {
                pooled[prefab] = new List<GameObject>();
            }
            pooled[prefab].Add(obj);
        }
        else
        {
            Object.Destroy(obj);
        }
    }

    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        var color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    public static void SetScale(this Transform transform, float scale)
    {
        transform.localScale = new Vector3(scale, scale, scale);
    }
}
