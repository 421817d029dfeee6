using UnityEngine;

namespace MogoEngine.UISystem
{
    /// <summary>A row of a DataGrid: the grid hands it its data through OnSetData.</summary>
    public class ItemRender : MonoBehaviour, IDataRender
    {
        public virtual void Awake()
        {
        }

        protected virtual void OnSetData(object data)
        {
        }

        void IDataRender.OnSetData(object data)
        {
            OnSetData(data);
        }
    }
}
