using UnityEngine;

public class Test : MonoBehaviour
{
    public Collider2D collider;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Left empty, but Unity still calls it on each 2D trigger entry.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
    }
}
