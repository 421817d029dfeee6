/*
 * Abstract base for views of grid items that draw through a Spine SkeletonAnimation found on the
 * object or its children. The model setter redraws the view, and subclasses override
 * UpdateAnimSkin, UpdateView and DestroySelf. The Complete handler is attached when the animation
 * is first found and again after each skin reset. While isGridMasked is true, the grid mask is
 * reapplied to the animation object after resets and new animations.
 */
using UnityEngine;

using QuabeRex.Actions;
using QuabeRex.Utils;

using Spine;

using Spine.Unity;
using AnimationState = Spine.AnimationState;

public abstract class ItemView : MonoBehaviour {
    private bool _isGridMasked = false;
    /// <summary>
    /// Setting it tells the current grid to update this item's holder, unless the item is a lock
    /// holder, then masks or unmasks the object. With no LevelController it only stores the value.
    /// </summary>
    public bool isGridMasked {
        get{
            return _isGridMasked;
        }
        set{
            _isGridMasked = value;
            var levelCtrl = LevelController.Current;
            if(levelCtrl!=null){
                var grid = levelCtrl.currGridView;
                if(grid!=null && !IsLockHolder){
                    grid.UpdateItemHolder(this);
                }
                var gridMask = levelCtrl.gridMask;
                if(gridMask != null) {
                    if(_isGridMasked){
                        gridMask.MaskGameObject(gameObject);
                    }else {
                        gridMask.UnmaskGameObject(gameObject);
                    }
                }
            }
        }
    }

    private bool _isLockHolder = false;
    public bool IsLockHolder {
        get {
            return _isLockHolder;
        }
        set {
            _isLockHolder = value;
        }
    }

    protected ItemModel _model;
    public virtual ItemModel model {
        get {
            return _model;
        }
        set {
            // Assigning a model redraws the view at once with isFirst true.
            _model = value;
            UpdateView(true);
        }
    }

    private MeshRenderer _spriteRenderer;
    /// <summary>
    /// Looked up on first use, on this object first and then on its children. If none is found it
    /// stays null and the search repeats on the next access.
    /// </summary>
    private MeshRenderer spriteRenderer {
        get {
            if (_spriteRenderer == null && gameObject!=null) {
                _spriteRenderer = GetComponent<MeshRenderer>();
                                
                if(_spriteRenderer == null) {
                    _spriteRenderer = gameObject.GetComponentInChildren<MeshRenderer>();
                }
            }

            return _spriteRenderer;
        }
    }

    protected SkeletonAnimation _anim;
    public SkeletonAnimation anim {
        get {
            if (_anim == null && gameObject!=null) {
                // The Complete handler is attached here only when the animation is first cached,
                // so later reads do not add it again.
                _anim = gameObject.GetComponentInChildren<SkeletonAnimation>();
                if(_anim != null) {
                    _anim.state.Complete += OnAnimCompleteDelegate;                    
                }
            }

            return _anim;
        }
    }

    /// <summary>
    /// Reading anim here may find and subscribe the animation first, which the next line then
    /// undoes.
    /// </summary>
    public virtual void OnRecycled(){
        if(anim){
            _anim.state.Complete -= OnAnimCompleteDelegate;
        }
    }

    public virtual void OnAnimCompleteDelegate(TrackEntry entry) {

    }

    public string animSkin {
        get {
            if (anim != null) {
                return _anim.initialSkinName;
            }
            return null;
        }
        // Setting a skin name resets the skeleton, refreshes it at once and reattaches the
        // Complete handler. With no animation found, the assignment does nothing.
        set {
            if (anim != null) {
                _anim.initialSkinName = value;
                _anim.Reset();
                _anim.LateUpdate();  // 确保及时刷新

                _anim.state.Complete += OnAnimCompleteDelegate; //this lose ref .. resume

                if(isGridMasked){
                    LevelController.Current.gridMask.MaskGameObject(_anim.gameObject);
                }
            }
        }
    }

    public virtual int row {
        get {
            return _model.row;
        }
    }
    public virtual int col {
        get {
            return _model.col;
        }
    }

    protected virtual void UpdateAnimSkin(string animName = null, bool loop = false, float startTime = 0) {
        // The base version only hides the object once the model is dead.
        if (_model.isDead) {
            gameObject.SetActive(false);
        }
    }

    public void SetAnimSkin(string skinname, string animName = null, bool loop = false, float startTime = 0) {
        // A null skin name or a missing animation makes the whole call do nothing, including the
        // optional animation.
        if(skinname!=null && anim != null) {
            _anim.Skeleton.SetSkin(skinname);
            _anim.Reset();

            _anim.state.Complete += OnAnimCompleteDelegate;  //this lose ref.. resume!

            if(isGridMasked){
                LevelController.Current.gridMask.MaskGameObject(_anim.gameObject);
            }

            if(animName!=null) {
                ShowAnim(animName, loop, startTime);
            }
        }
    }

    /// <summary>
    /// A dead model removes the view through DestroySelf; otherwise the view is redrawn with
    /// isFirst false.
    /// </summary>
    public virtual void OnHPChange() {
        if (_model.isDead) {
            DestroySelf();
        } else {
            UpdateView();
        }
    }


    public virtual bool ShowCollectAnim(int index)
	{
		// The base version rejects only negative indices.
		if (index < 0) {
			return false;
		}
		return true;
	}

    public virtual void UpdateView(bool isFirst = false) {
        UpdateAnimSkin();
    }
	
    public virtual void ResetPosition() {
       // The grid column maps to x and the row to y, keeping z. Example: row 2, col 3 gives (3, 2,
       // z).
       transform.localPosition = new Vector3(col, row, transform.localPosition.z);
    }

    public void ShowAnim(string animName, bool loop = false, float startTime = 0) {
        if (anim == null) return;
        // A name missing from the skeleton data only logs a warning and leaves the current
        // animation playing.
        if (_anim.Skeleton.Data.FindAnimation(animName) == null) {
            Debug.LogWarning("Cant Find AnimName:" + animName);
            return;
        }
        // Clearing the name first lets the next assignment start the animation even when it has
        // the same name. The setup pose removes leftovers of the previous animation.
        _anim.AnimationName = null;
        _anim.loop = loop;
        _anim.skeleton.SetToSetupPose();
        _anim.AnimationName = animName;
        // Advancing by startTime seconds starts the animation at that offset.
        _anim.Update(startTime);
        _anim.LateUpdate();
        _anim.LateUpdate(); //in spine latest version, need two LateUpdate calls to execute spine update twice

        if(isGridMasked){
            LevelController.Current.gridMask.MaskGameObject(_anim.gameObject);
        }
    }

    //get a string like "_lu" by a 2-dim vector
    public string GetDirectionalName(Vector2 direction, bool hasHorizontalInfo = false) {
        // Example: v2LeftUp gives "_u" when hasHorizontalInfo is false and "_lu" when it is true.
        if (!hasHorizontalInfo) {//如果只有4个方向的信息
            if (direction == DirectionUtil.v2LeftUp || direction == DirectionUtil.v2RightUp) {
                direction = Vector2.up;
            } else if (direction == DirectionUtil.v2LeftDown || direction == DirectionUtil.v2RightDown) {
                direction = Vector2.down;
            }
        }

        //spine动画命名规则是 spinemodelname_leveltype to lowercase + "_" + directionname 
        string dirName = string.Empty;
        if (direction == Vector2.up) {
            dirName = "_u";
        } else if (direction == Vector2.right) {
            dirName = "_r";
        } else if (direction == Vector2.down) {
            dirName = "_d";
        } else if (direction == Vector2.left) {
            dirName = "_l";
        } else if (direction == DirectionUtil.v2LeftUp) {
            dirName = "_lu";
        } else if (direction == DirectionUtil.v2RightUp) {
            dirName = "_ru";
        } else if (direction == DirectionUtil.v2LeftDown) {
            dirName = "_ld";
        } else if (direction == DirectionUtil.v2RightDown) {
            dirName = "_rd";
        }

        return dirName;
    }

    //////////////////////////// 以下protected方法需重写
    protected virtual void DestroySelf() {
        // Removal is left to the current grid view; with no controller or grid, nothing happens.
        if(LevelController.Current != null) {
            var grid = LevelController.Current.currGridView;
            if(grid != null) {
                grid.DestroyItem(this);
            }
        }
	}
}
