/*
 * Rebinds skinned clothing to an avatar's skeleton. Stitch first catalogs the avatar's transforms
 * by name. It then creates an empty child under the avatar with the clothing's local pose. For
 * each source renderer it adds a skinned renderer to that one child, whose bones are the avatar
 * transforms with matching names.
 */
using System.Collections.Generic;
using UnityEngine;

public class Stitcher
{
    public GameObject Stitch(GameObject sourceClothing, GameObject targetAvatar)
    {
        var transformCatalog = new TransformCatalog(targetAvatar.transform);

        var sourceRenderers = sourceClothing.GetComponentsInChildren<SkinnedMeshRenderer>();
        var newClothing = AddChild(sourceClothing, targetAvatar.transform);
        foreach (var sourceRenderer in sourceRenderers)
        {
            var targetRenderer = AddSkinnedMeshRenderer(sourceRenderer, newClothing);
            // A bone name with no match in the avatar leaves null in that slot.
            targetRenderer.bones = TranslateTransforms(sourceRenderer.bones, transformCatalog);
        }
        return newClothing;
    }

    private GameObject AddChild(GameObject source, Transform parent)
    {
        return new GameObject(source.name)
        {
            transform =
            {
                parent = parent,
                localPosition = source.transform.localPosition,
                localRotation = source.transform.localRotation,
                localScale = source.transform.localScale
            }
        };
    }

    private SkinnedMeshRenderer AddSkinnedMeshRenderer(SkinnedMeshRenderer source, GameObject parent)
    {
        var target = parent.AddComponent<SkinnedMeshRenderer>();
        target.sharedMesh = source.sharedMesh;
        target.materials = source.materials;
        // Bounds are recomputed every frame, even when the renderer is off screen.
        target.updateWhenOffscreen = true;
        return target;
    }

    private Transform[] TranslateTransforms(Transform[] sources, TransformCatalog transformCatalog)
    {
        var targets = new Transform[sources.Length];

        for (var i = 0; i < sources.Length; i++)
        {
            targets[i] = DictionaryExtensions.Find(transformCatalog, sources[i].name);
        }

        return targets;
    }

    private class TransformCatalog : Dictionary<string, Transform>
    {
        public TransformCatalog(Transform transform)
        {
            Catalog(transform);
        }

        void Catalog(Transform transform)
        {
            // When names repeat, the transform reached later in this depth-first walk replaces the
            // earlier entry.
            if (ContainsKey(transform.name) && this[transform.name] != null)
            {
                Remove(transform.name);
            }
            Add(transform.name, transform);
            foreach (Transform child in transform)
            {
                Catalog(child);
            }
        }
    }

    private class DictionaryExtensions
    {
        public static TValue Find<TKey, TValue>(Dictionary<TKey, TValue> source, TKey key)
        {
            // Returns the default value, null for a Transform, when the key is missing, instead of
            // throwing.
            source.TryGetValue(key, out TValue result);
            return result;
        }
    }
}
