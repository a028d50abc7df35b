/*
 * Has empty Start and Update, so attaching it adds no behaviour.
 */
using UnityEngine;

public class BgVideo : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
