using UnityEngine;

public class ProceduralScene : MonoBehaviour
{
    public GameObject[] grids; //list of ground object
    public int levelSize; //the size of the level, the level is a square

    public float gridSize = 10.0f; //the size of one grid object

    void Start()
    {
        for (int h = 0; h < levelSize; h++)
        {
            for (int i = 0; i < levelSize; i++)
            {
                // Tiles are 2 * gridSize apart, for example 20 with the default 10. A levelSize of
                // 3 places tiles at 0, 20 and 40 on x and z.
                Instantiate(grids[Random.Range(0, grids.Length)], new Vector3(i * 2 * gridSize, 0, h * 2 * gridSize), Quaternion.identity);
            }
        }
    }
}
