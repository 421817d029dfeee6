// Stand-in for the in-game log viewer asset's component (Reporter): shows nothing; its object can be
// switched on and off like any other.
using UnityEngine;

public class Reporter : MonoBehaviour { }
