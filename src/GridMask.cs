/*
 * Masks sprites and Spine meshes to the visible part of a grid by swapping their materials for
 * copies that carry a stencil reference, and keeps a set of stencil quads in step with the grid
 * camera. Init must run first: it clones the materials, builds the main quad sized to the camera's
 * column and row count, and subscribes to the camera's move events. On each moving or
 * move-complete event, the main quad is recentred on the viewport. FindHoleRects then scans the
 * viewport for invalid cells, and UpdateHoles lays the resulting rectangles out on a pool of hole
 * quads. MaskGameObject and UnmaskGameObject swap materials through two static caches keyed by
 * material name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;
using Spine.Unity;

public class GridMask : MonoBehaviour
{
    /// <summary>
    /// Set as _StencilRef on the main quad and as _MaskStencilRef on every masked material, while
    /// hole quads carry MASK_HOLE_FLAG instead.
    /// </summary>
    private const int MASK_FLAG = 2;
    private const int MASK_HOLE_FLAG = 0;

    public Texture2D maskTexture;
    public Material maskMaterial;
    public Material maskedMaterial;
    public Material unmaskedMaterial;

    public Shader spineMaskedShader;

    /// <summary>
    /// Originals are keyed by their own name here, and masked copies by "GridMasked_" plus that
    /// name in spineMaskedMaterials. Being static and keyed by name, both caches are shared by all
    /// GridMask instances, and two distinct materials with the same name share one entry.
    /// </summary>
    static private Dictionary<string, Material> spineMaskedMaterials = new Dictionary<string, Material>();
    static private Dictionary<string, Material> spineUnmaskedMaterials = new Dictionary<string, Material>();

    public GridCamera gridCamera;

    private Material maskMainMaterial;
    private Material maskHoleMaterial;

    private GameObject maskMain;
    /// <summary>
    /// Pooled hole quads: UpdateHoles reuses them by index, adds more when needed and deactivates
    /// the surplus rather than destroying it.
    /// </summary>
    private List<GameObject> maskHoles;

    public void Init()
    {
        //Init materials
        {
            // Replaces the assigned asset with a clone, so the stencil value and name set here
            // leave the asset itself unchanged; later sprite masked copies are cloned from this
            // instance.
            maskedMaterial = Instantiate(maskedMaterial);
            maskedMaterial.SetFloat("_MaskStencilRef", MASK_FLAG); //Sprite
            maskedMaterial.name = "GridMaskedMaterial";

            maskMainMaterial = Instantiate(maskMaterial);
            maskMainMaterial.SetFloat("_StencilRef", MASK_FLAG);
            maskMainMaterial.name = "GridMaskMainMaterial";

            // Both quad materials are cloned from the same maskMaterial and differ only in stencil
            // reference: 2 for the main quad, 0 for holes.
            maskHoleMaterial = Instantiate(maskMaterial);
            maskHoleMaterial.SetFloat("_StencilRef", MASK_HOLE_FLAG);
            maskHoleMaterial.name = "GridMaskHoleMaterial";
        }

        //Init masks
        {
            maskMain = CreateMask("Main", maskMainMaterial);
            // CreateMask builds a one-unit quad, so scaling by the camera's column and row count
            // makes it span exactly that many cells.
            maskMain.transform.localScale = new Vector3(LevelController.Current.level.currentGrid.cameraColCount, LevelController.Current.level.currentGrid.cameraRowCount, 1);
            maskMain.transform.SetParent(transform, false);
            maskHoles = new List<GameObject>();
        }
        //Init events
        {
            gridCamera.MoveStartEvent += OnGridMoveStart;
            gridCamera.MovingEvent += OnGridMoving;
            gridCamera.MoveCompleteEvent += OnGridMoveComplete;
        }
    }

    /// <summary>
    /// Sprites get a copy of maskedMaterial, while Spine skeletons get their MeshRenderer materials
    /// cloned with spineMaskedShader. Children are included, and calling this on an already-masked
    /// object changes nothing because masked names are skipped.
    /// </summary>
    public void MaskGameObject(GameObject go)
    {
        SpriteRenderer[] spriteRenderers = go.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < spriteRenderers.Length; ++i)
        {
            ChangeMat(spriteRenderers[i], true);
        }

        SkeletonAnimation[] spineAnims = go.GetComponentsInChildren<SkeletonAnimation>();
        for (int i = 0; i < spineAnims.Length; ++i)
        {
            MeshRenderer meshRenderer = spineAnims[i].gameObject.GetComponent<MeshRenderer>();
            ChangeMat(meshRenderer);
        }
    }

    /// <summary>
    /// Restores the originals recorded by ChangeMat; materials that were never masked are left as
    /// they are.
    /// </summary>
    public void UnmaskGameObject(GameObject go)
    {
        SpriteRenderer[] spriteRenderers = go.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < spriteRenderers.Length; ++i)
        {
            RevertMat(spriteRenderers[i]);
        }

        SkeletonAnimation[] spineAnims = go.GetComponentsInChildren<SkeletonAnimation>();
        for (int i = 0; i < spineAnims.Length; ++i)
        {
            MeshRenderer meshRenderer = spineAnims[i].gameObject.GetComponent<MeshRenderer>();
            RevertMat(meshRenderer);
        }
    }

    private void ChangeMat(Renderer render, bool sprite = false)
    {
        // sharedMaterials returns an array copy, so edits are made on it and the whole array is
        // assigned back at the end.
        var mats = render.sharedMaterials;
        for (int i = 0; i < mats.Length; ++i)
        {
            var mat = mats[i];
            if (mat == null)
            {
                continue;
            }
            if (spineMaskedMaterials.ContainsKey(mat.name))
            {
                continue;
            }
            // The first time a material name is seen, the original is recorded and one masked copy
            // is built and cached, and every later renderer with that name reuses it. The renderer
            // kind at that first call therefore decides whether the copy is a sprite or a Spine
            // one.
            if (spineUnmaskedMaterials.ContainsKey(mat.name) == false)
            {
                spineUnmaskedMaterials.Add(mat.name, mat);

                Material tempMat = null;
                if (sprite)
                {
                    // Sprite copies ignore the original's properties and start from
                    // maskedMaterial; the original is kept only so it can be restored.
                    tempMat = Instantiate(maskedMaterial);
                    tempMat.CopyPropertiesFromMaterial(maskedMaterial);
                }
                else
                {
                    tempMat = Instantiate(mat);
                    tempMat.shader = spineMaskedShader;
                }

                tempMat.SetFloat("_MaskStencilRef", MASK_FLAG);
                tempMat.name = "GridMasked_" + mat.name;
                spineMaskedMaterials.Add(tempMat.name, tempMat);
            }

            // Example: a material named "Hero" is replaced by the cached "GridMasked_Hero".
            mats[i] = spineMaskedMaterials["GridMasked_" + mat.name];
        }
        render.sharedMaterials = mats;
    }

    private void RevertMat(Renderer render)
    {
        var mats = render.sharedMaterials;
        for (int i = 0; i < mats.Length; ++i)
        {
            var mat = mats[i];
            if (mat == null)
            {
                continue;
            }
            // Originals and unknown materials pass through; only names found in
            // spineMaskedMaterials are reverted.
            if (spineUnmaskedMaterials.ContainsKey(mat.name))
            {
                continue;
            }
            if (spineMaskedMaterials.ContainsKey(mat.name) == false)
            {
                continue;
            }

            // Strips the prefix, so "GridMasked_Hero" maps back to "Hero".
            string unmaskedMatName = mat.name.Substring(("GridMasked_").Length);
            if (spineUnmaskedMaterials.ContainsKey(unmaskedMatName))
            {
                Material unmaskedMat = spineUnmaskedMaterials[unmaskedMatName];
                mats[i] = unmaskedMat;
            }
            else
            {
                Debug.LogWarning("GridMask::UnmaskGameObject: Can not find unmasked material(" + unmaskedMatName + ").");
            }
        }
        render.sharedMaterials = mats;
    }

    private void OnGridMoveStart(Vector3 position)
    {
    }

    private void OnGridMoving(Vector3 position)
    {
        UpdateMain();
        UpdateHoles();
    }

    private void OnGridMoveComplete(Vector3 position)
    {
        UpdateMain();
        UpdateHoles();
    }

    private void UpdateMain()
    {
        GridViewport gridUnityView = GridCamera.current.viewport;
        TransformUtil.SetPositionXY(maskMain.transform, gridUnityView.centerX, gridUnityView.centerY, true);
    }

    private void UpdateHoles()
    {
        List<Rect> holeRects = FindHoleRects();
        int i = 0;
        for (; i < holeRects.Count; ++i)
        {
            Rect holeRect = holeRects[i];
            if (maskHoles.Count <= i)
            {
                maskHoles.Add(CreateMask("Hole" + i, maskHoleMaterial));
                maskHoles[i].transform.SetParent(transform, false);
            }
            // Rects from FindHoleRects hold their far edges in width and height, so the size is
            // far edge minus start. Cell centres sit on integer coordinates, hence the -1 in the
            // centre: a single cell at column 3 (x 3, far edge 4) gets scale 1 and x position
            // (4+3-1)/2 = 3.
            maskHoles[i].transform.localScale = new Vector3((holeRect.width - holeRect.x), (holeRect.height - holeRect.y), 1);
            maskHoles[i].transform.localPosition = new Vector3((holeRect.width + holeRect.x - 1f) * 0.5f, (holeRect.height + holeRect.y - 1f) * 0.5f, -0.0001f);
            maskHoles[i].SetActive(true);
        }
        // Quads beyond the current hole count are hidden, not destroyed, so the pool only grows.
        for (; i < maskHoles.Count; ++i)
        {
            maskHoles[i].SetActive(false);
        }
    }

    /// <summary>
    /// Scans the viewport cells row by row and returns rectangles covering every invalid cell, with
    /// x as column and y as row. isSaved marks cells already covered so later iterations skip them.
    /// The returned rects store far edges in width and height, not sizes.
    /// </summary>
    private List<Rect> FindHoleRects()
    {
        // Inset in cell units, applied on each side of an invalid cell that touches a visible
        // diagonal neighbour.
        const float gap = 0.045f;
        GridViewport gridUnityView = GridCamera.current.viewport;
        GridPosition start = gridUnityView.start;
        GridPosition end = gridUnityView.end;
        List<Rect> holeRectList = new List<Rect>();
        // Indexed relative to the viewport start as [row - start.row, col - start.col].
        bool[,] isSaved = new bool[end.row - start.row, end.col - start.col];
        for (int i = start.row; i < end.row; ++i)
        {
            for (int j = start.col; j < end.col; ++j)
            {
                if (isSaved[i - start.row, j - start.col])
                {
                    continue;
                }
                if (gridUnityView.IsCellValid(i, j))
                {
                    continue;
                }

                Rect holdRect = new Rect(j, i, 1, 1);
                bool addGapDown = false;
                bool addGapUp = false;
                bool addGapLeft = false;
                bool addGapRight = false;
                // Each diagonal that IsVisableAt reports as visible insets both sides it touches;
                // for example, LeftDown pulls in the bottom and the left.
                if (gridUnityView.IsVisableAt(i, j, DirectionUtil.dirToV2(Direction.LeftDown)))
                {
                    addGapDown = true;
                    addGapLeft = true;
                }
                if (gridUnityView.IsVisableAt(i, j, DirectionUtil.dirToV2(Direction.RightDown)))
                {
                    addGapDown = true;
                    addGapRight = true;
                }
                if (gridUnityView.IsVisableAt(i, j, DirectionUtil.dirToV2(Direction.LeftUp)))
                {
                    addGapUp = true;
                    addGapLeft = true;
                }
                if (gridUnityView.IsVisableAt(i, j, DirectionUtil.dirToV2(Direction.RightUp)))
                {
                    addGapUp = true;
                    addGapRight = true;
                }
                // Such cells are emitted alone and never merged. Example: a cell at row 2, col 5
                // with only LeftDown visible gives x 5.045, y 2.045 and far edges 6 and 3.
                // UpdateHoles then scales it to 0.955 and centres it at x (6+5.045-1)/2 = 5.0225.
                if (addGapDown || addGapUp || addGapRight || addGapLeft)
                {
                    float y = holdRect.y + (addGapDown ? gap : 0);
                    float height = holdRect.y + holdRect.height - (addGapUp ? gap : 0);
                    float x = holdRect.x + (addGapLeft ? gap : 0);
                    float width = holdRect.x + holdRect.width - (addGapRight ? gap : 0);
                    holdRect = new Rect(x, y, width, height);
                    holeRectList.Add(holdRect);
                    isSaved[i - start.row, j - start.col] = true;
                    continue;
                }

                //Extend Rect
                int step = 1;
                bool stopV = false;
                bool stopH = false;
                // Grows the rect from this cell. While it is square, it tries one more column and
                // one more row; otherwise it tries only the longer side. Candidates are tested
                // only along row i and column j, and each must be invalid, have no visible angle
                // and not already be saved. Once one side fails, the other keeps growing until it
                // fails too.
                while (true)
                {
                    if (holdRect.width == holdRect.height)
                    {
                        if (j + step < end.col && gridUnityView.IsCellValid(i, j + step) == false && gridUnityView.HasVisableAngle(i, j + step) == false && !isSaved[i - start.row, j - start.col + step])
                        {
                            holdRect.width += 1;
                        }
                        else
                        {
                            stopH = true;
                        }

                        if (i + step < end.row && gridUnityView.IsCellValid(i + step, j) == false && gridUnityView.HasVisableAngle(i + step, j) == false && !isSaved[i - start.row + step, j - start.col])
                        {
                            holdRect.height += 1;
                        }
                        else
                        {
                            stopV = true;
                        }
                    }
                    else if (holdRect.width > holdRect.height)
                    {
                        if (j + step < end.col && gridUnityView.IsCellValid(i, j + step) == false && gridUnityView.HasVisableAngle(i, j + step) == false && !isSaved[i - start.row, j - start.col + step])
                        {
                            holdRect.width += 1;
                        }
                        else
                        {
                            stopH = true;
                        }
                    }
                    else
                    {
                        if (i + step < end.row && gridUnityView.IsCellValid(i + step, j) == false && gridUnityView.HasVisableAngle(i + step, j) == false && !isSaved[i - start.row + step, j - start.col])
                        {
                            holdRect.height += 1;
                        }
                        else
                        {
                            stopV = true;
                        }
                    }

                    // Once both sides have stopped, the rect collapses to its longer side as a
                    // strip one cell wide, a column on ties. Example: cols j+1 and j+2 and row i+1
                    // qualify, but row i+2 and col j+3 don't. Growth reaches 3 wide by 2 high,
                    // then height becomes 1, leaving a 3-cell strip along row i.
                    if (stopV && stopH)
                    {
                        if (holdRect.height >= holdRect.width)
                        {
                            holdRect.width = 1;
                        }
                        else
                        {
                            holdRect.height = 1;
                        }
                        break;
                    }

                    ++step;
                }

                // Marks the strip's cells so the row-major scan skips them, since they all lie
                // right of or below the current cell.
                for (int h = 0; h < holdRect.width; ++h)
                {
                    for (int l = 0; l < holdRect.height; ++l)
                    {
                        isSaved[i - start.row + l, j - start.col + h] = true;
                    }
                }

                // Converts sizes to far edges, the form UpdateHoles expects.
                holdRect.width = holdRect.x + holdRect.width;
                holdRect.height = holdRect.y + holdRect.height;
                holeRectList.Add(holdRect);
            }
        }
        return holeRectList;
    }

    private GameObject CreateMask(string name, Material material)
    {
        GameObject mask = new GameObject(name);
        SpriteRenderer sprRenderer = mask.AddComponent<SpriteRenderer>();
        // Sprite.Create's default of 100 pixels per unit makes this 100-pixel region one world
        // unit wide, so localScale equals the cell count. A new Sprite is made for each quad.
        Sprite spr = Sprite.Create(maskTexture, new Rect(3, 3, 100, 100), new Vector2(0.5f, 0.5f));
        sprRenderer.sprite = spr;
        sprRenderer.sharedMaterial = material;
        return mask;
    }
}
