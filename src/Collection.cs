using UnityEngine;

/// <summary>
/// View of a collection (a toy under ice) on the board.
/// </summary>
public class Collection : MonoBehaviour
{
    public CollectionModel model;
}
