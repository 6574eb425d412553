using UnityEngine;

/// <summary>
/// The debug console's component; GameManager turns it off outside debug mode.
/// </summary>
public class ConsoleMy : MonoBehaviour
{
}
