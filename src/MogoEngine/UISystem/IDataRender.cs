/*
 * Lets callers pass any object to an implementer through OnSetData.
 */
using UnityEngine;

namespace MogoEngine.UISystem
{
    public interface IDataRender
    {
        void OnSetData(object data);
    }
}
