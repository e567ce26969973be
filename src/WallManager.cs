/*
 * On Awake, places one prefab copy at the centre of every filled cell of this object's tilemap,
 * parented to this object.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class WallManager : MonoBehaviour
{
    public GameObject prefab;
    Tilemap tilemap;

    void Awake()
    {
        tilemap = GetComponent<Tilemap>();

        BoundsInt bounds = tilemap.cellBounds;
        for (int x = bounds.min.x; x < bounds.max.x; x++)
            for (int y = bounds.min.y; y < bounds.max.y; y++)
            {
                Vector3Int cell = new Vector3Int(x, y, 0);
                if (tilemap.GetTile(cell) != null)
                    Instantiate(prefab, new Vector3(x + 0.5f, y + 0.5f, 0), Quaternion.identity, transform);
            }
    }
}
