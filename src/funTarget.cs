using UnityEngine;

/// <summary>
/// Empty behaviour with no state; Unity calls nothing useful here, so attaching it has no effect.
/// </summary>
public class funTarget : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
