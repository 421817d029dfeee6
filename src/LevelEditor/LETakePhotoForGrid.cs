/*
 * Renders the grid's occupied area to a JPEG byte array through a camera that stays disabled
 * except during capture. Awake registers the instance in current and OnDestroy clears it.
 * TakePhoto frames the camera on the grid model's span with one cell of margin on each side and
 * sizes a render texture. It then reads the texture back, encodes it and frees the textures,
 * calling grid.OnTakePhotoStart before and grid.OnTakePhotoEnd after.
 */
using UnityEngine;

namespace LevelEditor
{
	public class LETakePhotoForGrid : MonoBehaviour
	{
		private static LETakePhotoForGrid _current;
		public static LETakePhotoForGrid current { get { return _current; } }

		public Camera gridCamera;
		public LEGrid grid;

		private void Awake()
		{
			_current = this;

			gridCamera.enabled = false;
		}

		private void OnDestroy()
		{
			_current = null;
		}

		public byte[] TakePhoto()
		{
			int rowSpan = grid.model.rowSpan;
			int colSpan = grid.model.colSpan;
			if (rowSpan == 0 || colSpan == 0)
			{
				// An empty grid yields an empty array and leaves the camera untouched.
				return new byte[0];
			}
			
			// The two extra cells give one cell of margin on each side.
			float width = grid.transform.localScale.x * (colSpan + 2);
			float height = grid.transform.localScale.y * (rowSpan + 2);

			// Center of the span in the grid's local coordinates; colMin 0 and colSpan 9 give x 4.
			Vector3 cameraPosition = new Vector3(grid.model.colMin + (colSpan - 1) * 0.5f, grid.model.rowMin + (rowSpan - 1) * 0.5f, 0);
			Vector3 cameraWorldPosition = grid.transform.TransformPoint(cameraPosition);
			
			grid.OnTakePhotoStart();

			gridCamera.enabled = true;
			gridCamera.transform.position = new Vector3(cameraWorldPosition.x, cameraWorldPosition.y, cameraWorldPosition.z - 10);
			// An orthographic size of half the framed height fits the rows exactly, and the aspect
			// ratio fits the columns.
			gridCamera.orthographicSize = height * 0.5f;
			gridCamera.aspect = width / height;

			const int maxLength = 1024;

			// Width is 512 pixels per 9 columns, capped at 1024, and height follows the framed
			// aspect; with unit scale, 9 columns and 27 rows frame 11 by 29 units, giving 512 by
			// 1349 pixels, which the height cap scales to 388 by 1024.
			int destWidth = Mathf.Min((int)(colSpan / 9f * 512), maxLength);
			int destHeight = (int)(destWidth * height / width);
			if (destHeight > maxLength)
			{
				destWidth = (int)(maxLength / (float)destHeight * destWidth);
				destHeight = maxLength;
			}

			var rt = new RenderTexture(destWidth, destHeight, 24, RenderTextureFormat.ARGB32);

			gridCamera.targetTexture = rt;
			gridCamera.Render();

			// ReadPixels copies from the active render texture, so it is set before reading.
			RenderTexture.active = rt;

			var tex = new Texture2D(destWidth, destHeight, TextureFormat.RGB24, false);
			tex.ReadPixels(new Rect(0, 0, destWidth, destHeight), 0, 0);
			tex.Apply();

			byte[] data = tex.EncodeToJPG();

			// Detached and destroyed here, since both textures are created anew on each call.
			gridCamera.targetTexture = null;
			RenderTexture.active = null;
			DestroyImmediate(rt);
			DestroyImmediate(tex);

			gridCamera.enabled = false;

			grid.OnTakePhotoEnd();

			return data;
		}
	}
}
