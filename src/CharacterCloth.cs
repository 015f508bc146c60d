/*
 * Dresses the character at start: each clothing prefab is instantiated, stitched onto this
 * object's skeleton, and the temporary instance is then destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterCloth : MonoBehaviour
{
    private List<GameObject> wornClothing = new List<GameObject>();
    public GameObject[] clothing;
    private GameObject avatar;
    private Stitcher stitcher;

    public void Start()
    {
        if (clothing.Length > 0)
        {
            ClothesUpdate();
        }
    }
    public void ClothesUpdate()
    {
        stitcher = new Stitcher();
        avatar = gameObject;
        foreach (GameObject toClothes in clothing)
        {
            Wear(toClothes);
        }
    }

    public void Wear(GameObject clothing)
    {
        if (clothing == null)
        {
            return;
        }
        clothing = Instantiate(clothing);
        // Covers a call to Wear before Start by setting up the avatar and stitcher, though this
        // also wears every listed item.
        if (avatar == null)
        {
            ClothesUpdate();
        }
        // Only the stitched copy is kept; the instantiated source is destroyed right after.
        wornClothing.Add(stitcher.Stitch(clothing, avatar));
        Destroy(clothing);
    }
}
