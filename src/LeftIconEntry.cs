/*
 * Abstract MonoBehaviour with no members of its own, usable only as a base type.
 */
using UnityEngine;

public abstract class LeftIconEntry : MonoBehaviour
{
}
