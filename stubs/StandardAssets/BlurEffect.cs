// Stand-in for the engine package's blur image effect: nothing is rendered, the game only
// switches it on and off through enabled.
using UnityEngine;

public class BlurEffect : MonoBehaviour
{
}
