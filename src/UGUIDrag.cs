/*
 * Lets a RectTransform follow the pointer through UGUI drag events while keeping the grab offset.
 * OnBeginDrag clears isDrag, so SetDragObjPostion only records the offset between the object and
 * the pointer's world point. OnDrag and OnEndDrag then place the object at the pointer plus that
 * offset, and with an orthographic press camera they clamp the pivot to the camera's visible
 * rectangle. Nothing changes when the screen point does not hit the rectangle's plane.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// UGUI拖拽脚本，需要挂在RectTransform上
/// </summary>
[RequireComponent(typeof (RectTransform))]
public class UGUIDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	#region PrivateVariables
	private bool isDrag;        //是否在拖拽
	private float posX;
	private float posY;
	private Vector3 offset = Vector3.zero;      //脱离的位置
	private Camera curCamera;
	#endregion

	#region IDragHandler
	public void OnBeginDrag (PointerEventData eventData)
	{
		// Clearing the flag makes the first call record the offset rather than move, so the object
		// does not jump to the pointer.
		isDrag = false;
		SetDragObjPostion(eventData);
	}

	public void OnDrag(PointerEventData eventData)
	{
		isDrag = true;
		SetDragObjPostion(eventData);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		// isDrag is still true from OnDrag, so the end applies the final pointer position once
		// more.
		SetDragObjPostion (eventData);
	}
	#endregion

	#region PrivateFunction
	private void SetDragObjPostion(PointerEventData eventData)
	{
		//获取当前拖拽的对象的RectTransform组件
		RectTransform json = GetComponent<RectTransform> ();
		//用于接收返回的世界坐标
		Vector3 vec3 = Vector3.zero;
		//将屏幕坐标转换成世界坐标，传入当前拖拽对象的RectTransform组件，屏幕坐标，触发事件的相机(结果会赋值给vec3)
		if (RectTransformUtility.ScreenPointToWorldPointInRectangle(json,eventData.position,eventData.pressEventCamera,out vec3))
		{
			//判断是否在拖拽
			if (isDrag)
			{
				//设置当前对象的世界坐标(拖拽对象点脱离时候的位置加上拖拽鼠标位置的世界坐标)
				json.position = vec3 + offset;
				//将脚本保存的相机赋值给当前按下的赋值的相机
				curCamera = eventData.pressEventCamera;
				//如果当前鼠标按下的相机为正交相机
				if (curCamera != null && curCamera.orthographic)
				{
					//设置一小段储存变量，用来存放x,y
					posX = json.position.x;
					// With orthographic size 5 on a 1920×1080 screen and the camera at the origin,
					// x stays in [-8.89, 8.89] and y in [-5, 5]; only the pivot is clamped, so the
					// edges can still leave the view.
					posY = json.position.y;
					//取得相机的半径尺寸
					float camSizeY = curCamera.orthographicSize;
					//取得相机的宽
					float camSizeX = camSizeY*Screen.width/Screen.height;
					//取得对象的x坐标(限制在相机最大x和最小x之间)
					posX = Mathf.Clamp(posX,-camSizeX + curCamera.transform.position.x,camSizeX + curCamera.transform.position.x);
					//取得对象的y坐标(限制在相机最大y和最小y之间)
					posY = Mathf.Clamp(posY,-camSizeY + curCamera.transform.position.y,camSizeY + curCamera.transform.position.y);
					//将设置后的x，y,z 赋值给拖拽对象的坐标
					json.position = new Vector3(posX , posY, json.position.z);
				}
			}
			else
			{
				//计算拖拽开始拖拽位置和当前拖拽完成之后的对象位置的差距值
				offset = json.position - vec3;
			}
		}
	}
	#endregion
}
