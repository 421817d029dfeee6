/*
 * Spine attachment factory: region and mesh attachments take a path, while bounding-box and path
 * attachments take only a skin and a name.
 */
using System;

namespace Spine {
	public interface AttachmentLoader {
		RegionAttachment NewRegionAttachment (Skin skin, String name, String path);

		MeshAttachment NewMeshAttachment (Skin skin, String name, String path);

		BoundingBoxAttachment NewBoundingBoxAttachment (Skin skin, String name);
        
        PathAttachment NewPathAttachment(Skin skin, String name);
	}
}
