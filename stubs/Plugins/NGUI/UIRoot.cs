// Stand-in for NGUI's UIRoot: the top of the UI; its local space holds screen pixels centred on the screen.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}
