/*
 * Copies the inspector-assigned materials into static fields on Awake, so any code can read them
 * without holding a reference; they stay null until then.
 */
using UnityEngine;

public class ReferenceManager : MonoBehaviour
{
    [SerializeField] private Material _spritesDefault;
    [SerializeField] private Material _whiteSilhouette;
    [SerializeField] private Material _redSilhouette;

    public static Material spritesDefault;
    public static Material whiteSilhouette;
    public static Material redSilhouette;

    void Awake()
    {
        spritesDefault = _spritesDefault;
        whiteSilhouette = _whiteSilhouette;
        redSilhouette = _redSilhouette;
    }
}
