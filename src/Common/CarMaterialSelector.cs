/*
 * Gives each car a random look by assigning one of the listed materials to its mesh at start;
 * integer Range excludes the upper bound, so every entry can be picked.
 */
using UnityEngine;

namespace Common
{
    public class CarMaterialSelector : MonoBehaviour
    {
        [Tooltip("the mesh of the car which uses texture/material")]
        public Renderer RenderingMesh;

        [Tooltip("reference all material for this mesh")]
        public Material[] Materials;
        // Start is called before the first frame update
        void Start()
        {
            RenderingMesh.material = Materials[UnityEngine.Random.Range(0, Materials.Length)];
        }
    }

}
