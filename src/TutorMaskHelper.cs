/*
 * Builds a stencil mask over a tutorial screen with rectangular holes at highlighted grid cells.
 * Start makes per-instance copies of the mask and masked materials with the stencil reference set.
 * CreateMaskHoles merges the sorted cell positions into vertical or horizontal runs and places one
 * Image hole per run under holesHolder. ClearMaskHolder destroys those holes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;


public class TutorMaskHelper : MonoBehaviour
{
    public Material maskMaterial;
    public Material maskedMaterial;
    private Material maskMainMaterial;
    private Material maskedMainMaterial;
    public GameObject maskMain;
    public GameObject maskedMain;
    public GameObject holesHolder;

    private const int MASK_FLAG = 3;//0B11 -> 3, bit 0 set bit1
    /// <summary>
    /// Padding added to each hole's width and height and centred, before scaling.
    /// </summary>
    private const float DEFAULT_HOLE_SIZE = 116f;

    void Start()
    {
        //Create Material
        maskMainMaterial = UnityEngine.Object.Instantiate<Material>(maskMaterial);
        maskMainMaterial.SetFloat("_StencilRef", MASK_FLAG);
        maskMainMaterial.name = "TutorMaskMainMaterial";

        maskedMainMaterial = UnityEngine.Object.Instantiate<Material>(maskedMaterial);
        maskedMainMaterial.SetFloat("_MaskStencilRef", MASK_FLAG);
        maskedMainMaterial.name = "TutorMaskedMainMaterial";

        SetMask(maskMain, maskMainMaterial);
        SetMask(maskedMain, maskedMainMaterial);
    }

    void SetMask(GameObject obj, Material mat)
    {
        Image maskMainImage = obj.GetComponent<Image>();
        maskMainImage.material = mat;
    }

    public void ClearMaskHolder()
    {
        // Walks backwards because children are looked up by index while being destroyed.
        for (int i = holesHolder.transform.childCount - 1; i > -1; i--)
        {
            GameObject.Destroy(holesHolder.transform.GetChild(i).gameObject);
        }
    }

    public void CreateMaskHoles(List<GridPosition> highlightPoses)
    {
        // Sorting by row and then column makes each run start at its lowest row and column; the
        // caller's list is reordered in place.
        highlightPoses.Sort((x, y) =>
        {
            int rowCompare = x.row.CompareTo(y.row);
            return rowCompare != 0 ? rowCompare : x.col.CompareTo(y.col);
        });

        // The 0.01 here and the 100 below cancel, so a world offset is divided by lossyScale.x to
        // get local units.
        float scale = 0.01f / transform.lossyScale.x;
        float holeSize = DEFAULT_HOLE_SIZE * scale;
        HashSet<GridPosition> remaining = new HashSet<GridPosition>(highlightPoses);

        for (int i = 0; i < highlightPoses.Count; i++)
        {
            GridPosition pos = highlightPoses[i];
            if (!remaining.Contains(pos))
            {
                continue;
            }

            // measure how far the highlighted run reaches downwards and sideways
            int rows = 0;
            int cols = 0;
            GridPosition next;
            do
            {
                rows++;
                next = new GridPosition(pos.row + rows, pos.col);
            } while (remaining.Contains(next));

            do
            {
                cols++;
                next = new GridPosition(pos.row, pos.col + cols);
            } while (remaining.Contains(next));

            // Keeps one direction: vertical when strictly longer, else horizontal. E.g. from (2,3)
            // with (3,3),(4,3),(2,4) present, rows 3 and cols 2 give a 3x1 hole, and (2,4) later
            // gets its own.
            if (rows > cols)
            {
                cols = 1;
            }
            else
            {
                rows = 1;
            }

            Vector2 startPos = GetCellWorldPos(pos.row, pos.col);
            Vector2 endPos = startPos;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    remaining.Remove(new GridPosition(pos.row + r, pos.col + c));
                    endPos = GetCellWorldPos(pos.row + r, pos.col + c);
                }
            }

            // Spans the world distance from the first to the last cell of the run, so a single
            // cell gets only the padding. The hole is then shifted half the padding left and down
            // so the margin is even.
            Vector3 size = (endPos - startPos) * 100f * scale;
            GameObject hole = CreateHole("Hole_" + pos.row + "_" + pos.col);
            hole.transform.SetParent(holesHolder.transform);

            RectTransform holeRect = hole.transform as RectTransform;
            holeRect.position = startPos;
            holeRect.pivot = Vector2.zero;
            holeRect.localScale = Vector3.one;
            holeRect.localPosition = new Vector3(holeRect.localPosition.x - 0.5f * holeSize, holeRect.localPosition.y - 0.5f * holeSize, 0f);
            holeRect.sizeDelta = new Vector2(size.x + holeSize, size.y + holeSize);
        }
    }

    GameObject CreateHole(string name)
    {
        GameObject hole = new GameObject(name);
        hole.AddComponent<Image>();
        SetMask(hole, maskMaterial);
        return hole;
    }

    Vector2 GetCellWorldPos(int row, int col)
    {
        Transform gridTransform = LevelController.Current.currGridView.transform;
        // The grid view's local space puts column on x and row on y, one unit per cell.
        return gridTransform.TransformPoint(col, row, 0f);
    }
}
