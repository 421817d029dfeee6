/*
 * Helpers for UI images and textures. Two methods size an Image's RectTransform from its sprite's
 * pixel rectangle. GetImageSize reads width and height from the header bytes of a PNG, JPEG or GIF
 * file without decoding the image, and returns false when the file is missing or unrecognized.
 * ScaleTexture2D resamples a texture by box averaging, and TrimTexture2D cuts fully transparent
 * columns and rows from its edges; both build a new RGBA32 texture and upload it only when asked.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

namespace QuabeRex.Utils {
    public static class ImageUtil {
        /// <summary>
        /// Width and height are the sprite's pixel rect divided by the Image's pixelsPerUnit; a
        /// null image or null sprite leaves everything unchanged.
        /// </summary>
        public static void SetSizeAsSpriteNativeSize(Image image) {
            if (image != null) {
                Sprite sprite = image.sprite;
                if (sprite != null) {
                    float width = sprite.rect.width / image.pixelsPerUnit;
                    float height = sprite.rect.height / image.pixelsPerUnit;
                    // Collapsing the anchors onto anchorMin makes sizeDelta the absolute size
                    // rather than an offset from the anchor span, e.g. a 200x100 sprite at 2
                    // pixels per unit becomes 100x50.
                    image.rectTransform.anchorMax = image.rectTransform.anchorMin;
                    image.rectTransform.sizeDelta = new Vector2(width, height);
                }
            }
        }

        /// <summary>
        /// The sprite is assigned first so the size comes from the new sprite.
        /// </summary>
        public static void SetImageWithSpriteNativeSize(Image image, Sprite sprite) {
            image.sprite = sprite;
            SetSizeAsSpriteNativeSize(image);
        }

        /// <summary>
        /// Only the leading bytes decide the format, checked as PNG first, then JPEG, then GIF.
        /// </summary>
        public static bool GetImageSize(string imgPath, out int width, out int height) {
            byte[] GIF_ID = new byte[]{ (byte)0x47, (byte)0x49, (byte)0x46 }; //GIF 3 byte 
            byte[] PNG_ID = new byte[]{ (byte)0x89, (byte)0x50, (byte)0x4E, (byte)0x47, (byte)0x0D, (byte)0x0A, (byte)0x1A, (byte)0x0A }; //PNG 8 byte
            byte[] JPG_ID = new byte[]{ (byte)0xFF, (byte)0xD8, (byte)0xFF }; //JPG 3 byte
            // True only when the buffer is at least as long as the signature and starts with it.
            Func<byte[], byte[], bool> CompareBytesWithIds = new Func<byte[], byte[], bool>((bytes, sigBytes) => {
                if (bytes.Length >= sigBytes.Length) {
                    for (int i = 0, iMax = sigBytes.Length; i < iMax; i++) {
                        if (bytes[i] != sigBytes[i]) {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            });

            // Out parameters must be set before any return path, and these zeros are what callers
            // see whenever false is returned.
            width  = 0;
            height = 0;

            bool isSucceed = false;
            if (File.Exists(imgPath)) {
                using (FileStream fileStream = File.OpenRead(imgPath)) {
                    long fileLen = fileStream.Length;

                    // One 8-byte buffer serves for the signature and later for the size fields;
                    // bytes past the end of a short file keep their zero value.
                    byte[] sigBytes = new byte[8];
                    fileStream.Read(sigBytes, 0, sigBytes.Length);
                    if (CompareBytesWithIds(sigBytes, PNG_ID)) {
                        // Width and height are two big-endian 32-bit integers at offsets 16 to 23,
                        // and the code requires more than 24 bytes before reading them.
                        if (fileLen > 24) {
                            fileStream.Seek(16, SeekOrigin.Begin);
                            fileStream.Read(sigBytes, 0, 8);

                            // E.g. bytes 00 00 01 00 give a width of 256.
                            width  = (sigBytes[0] << 24) | (sigBytes[1] << 16) | (sigBytes[2] << 8) | sigBytes[3];
                            height = (sigBytes[4] << 24) | (sigBytes[5] << 16) | (sigBytes[6] << 8) | sigBytes[7];

                            isSucceed = true;
                        }

                    } else if (CompareBytesWithIds(sigBytes, JPG_ID)) {
                        // Scanning starts after the first two bytes; each pass finds the next 0xFF
                        // and takes the byte after it as the marker code, or -1 at end of stream.
                        fileStream.Seek(2, SeekOrigin.Begin);
                        bool done = false;
                        while (!done) {
                            int id = -1;
                            while ((id = fileStream.ReadByte()) != -1) {
                                if (id == 0xFF) {
                                    id = fileStream.ReadByte();
                                    break;
                                }
                            }

                            // Any code in the first list marks a segment holding the dimensions;
                            // 217 and 218 stop the scan with no size found.
                            switch (id) {
                            case 192:
                            case 193:
                            case 194:
                            case 195:
                            case 197:
                            case 198:
                            case 199:
                            case 201:
                            case 202:
                            case 203:
                            case 205:
                            case 206:
                            case 207:
                                // Skips three bytes, then reads height before width as big-endian
                                // 16-bit values, e.g. 01 E0 02 80 gives height 480 and width 640.
                                fileStream.Seek(3, SeekOrigin.Current);
                                fileStream.Read(sigBytes, 0, 4);

                                height = (sigBytes[0] << 8) | sigBytes[1];
                                width  = (sigBytes[2] << 8) | sigBytes[3];

                                isSucceed = true;
                                done = true;
                                break;

                            case 217:
                            case 218:
                                done = true;
                                break;

                            // -1 means the stream ended; the position check below then leaves the
                            // loop.
                            case -1:
                                break;

                            default:
                                // Other segments start with a big-endian length that counts its
                                // own two bytes, hence the - 2; e.g. 00 10 skips 14 bytes.
                                int length = (fileStream.ReadByte() << 8) + fileStream.ReadByte() - 2;
                                fileStream.Seek(length, SeekOrigin.Current);
                                break;
                            }

                            // Leaves the loop once the position reaches or passes the end, so a
                            // file without a size marker returns false.
                            if (!done && fileStream.Position >= fileLen) {
                                break;
                            }
                        }

                    } else if (CompareBytesWithIds(sigBytes, GIF_ID)) {
                        // Width and height are little-endian 16-bit values at offsets 6 to 9, e.g.
                        // 40 01 gives 320.
                        if (fileLen > 10) {
                            fileStream.Seek(6, SeekOrigin.Begin);
                            fileStream.Read(sigBytes, 0, 4);

                            width  = sigBytes[0] | (sigBytes[1] << 8);
                            height = sigBytes[2] | (sigBytes[3] << 8);

                            isSucceed = true;
                        }
                    }
                }
            }

            return isSucceed;
        }

        /// <summary>
        /// The target size is the source size times wScale and hScale, rounded to whole pixels;
        /// each output pixel averages the source area it covers, with partial pixels at the window
        /// edges weighted by how much of them lies inside.
        /// </summary>
        public static Texture2D ScaleTexture2D(Texture2D srcTex, float wScale, float hScale, bool mipmap = false, bool apply = false, bool makeNoLongerReadable = false) {
            int srcW = srcTex.width;
            int srcH = srcTex.height;
            int dstW = Mathf.RoundToInt(srcW * wScale);
            int dstH = Mathf.RoundToInt(srcH * hScale);
            // Returns srcTex itself rather than a new texture when rounding leaves the size
            // unchanged, so the result may be the same object as the input.
            if (dstW == srcW && dstH == srcH) {
                return srcTex;
            }

            // pixel averaging - better for downscaling 
            Color32[] srcPixels = srcTex.GetPixels32(0);
            // Destination pixels are written row by row from index 0.
            Color32[] dstPixels = new Color32[dstW * dstH];
            float xScale   = (float)dstW / srcW;
            float yScale   = (float)dstH / srcH;
            // xRScale and yRScale are how many source pixels one destination pixel spans; the
            // 0.9999 factor keeps the window's end just short of the next pixel boundary so no
            // extra column or row is pulled in.
            float xRScale  = 1.0f / xScale;
            float yRScale  = 1.0f / yScale;
            float xRWindow = 0.9999f * xRScale;
            float yRWindow = 0.9999f * yRScale;
            int srcPxW = srcW;
            int dstPxW = dstW;
            int srcPixIndex = 0;
            for (int h = 0; h < dstH; h++) {
                float startY   = yRScale * h;
                float endY     = startY + yRWindow;
                int startPixY = (int)startY;
                int endPixY   = (int)endY;
                // fracY1 is the covered share of the first source row and fracY2 the uncovered
                // share of the last; fracX1 and fracX2 play the same roles along x.
                float fracY1  = startPixY + 1 - startY;
                float fracY2  = endPixY   + 1 - endY;
                // srcPixIndex grows by dstW per destination row, so it is the index in dstPixels
                // where this row starts.
                int dstPixIndex = srcPixIndex;
                for (int w = 0; w < dstW; w++) {
                    float startX = xRScale * w;
                    float endX   = startX + xRWindow;
                    int startPixX = (int)startX;
                    int endPixX   = (int)endX;
                    float fracX1  = startPixX + 1 - startX; 
                    float fracX2  = endPixX   + 1 - endX;
                    // collect pixel values from the source 
                    float outA = 0.0f;
                    float outR = 0.0f;
                    float outG = 0.0f;
                    float outB = 0.0f;
                    int srcPixLineIndex = startPixY * srcPxW;
                    float fracY = fracY1;
                    for (int pxY = startPixY; pxY <= endPixY; pxY++) {
                        // The last row drops its uncovered tail; when the window lies within one
                        // row this leaves endY - startY.
                        if (pxY == endPixY) {
                            fracY -= fracY2;
                        }
                        float fracYxScale = fracY * yScale;
                        int srcPixX = srcPixLineIndex + startPixX;
                        float fracX = fracX1;
                        for (int pxX = startPixX; pxX <= endPixX; pxX++) {
                            // Clamps the read to the last source pixel so rounding at the far edge
                            // cannot index past the array.
                            if (srcPixX >= srcPixels.Length) {
                                srcPixX = srcPixels.Length - 1;
                            }
                            if (pxX == endPixX) {
                                fracX -= fracX2;
                            }

                            // Weights add up to about 1 per output pixel; e.g. scaling 4 to 2
                            // wide, w = 1 spans 2 to 3.9998, giving column 2 a weight of 0.5 and
                            // column 3 a weight of 0.4999.
                            float pixelMutiply = fracX * fracYxScale * xScale;
                            outA += srcPixels[srcPixX].a * pixelMutiply;
                            outR += srcPixels[srcPixX].r * pixelMutiply;
                            outG += srcPixels[srcPixX].g * pixelMutiply;
                            outB += srcPixels[srcPixX].b * pixelMutiply;
                            
                            srcPixX++;
                            // Only the first column of the window uses a partial fraction; middle
                            // columns count fully and the last subtracts its tail.
                            fracX = 1.0f;
                        }
                        srcPixLineIndex += srcPxW;
                        fracY = 1.0f;
                    }
                    // Each weighted sum is rounded to the nearest integer before being stored as a
                    // byte channel.
                    dstPixels[dstPixIndex].a = (byte)Mathf.RoundToInt(outA);
                    dstPixels[dstPixIndex].r = (byte)Mathf.RoundToInt(outR);
                    dstPixels[dstPixIndex].g = (byte)Mathf.RoundToInt(outG);
                    dstPixels[dstPixIndex].b = (byte)Mathf.RoundToInt(outB);
                    dstPixIndex++;
                }
                srcPixIndex += dstPxW;
            }

            // With apply false the pixels are only set on the new texture, so the caller must call
            // Apply before it is drawn.
            Texture2D resultTex = new Texture2D(dstW, dstH, TextureFormat.RGBA32, mipmap);
            resultTex.SetPixels32(dstPixels);
            // A true makeNoLongerReadable drops the CPU copy on Apply, so pixel reads on the
            // result are no longer allowed.
            if (apply) {
                resultTex.Apply(mipmap, makeNoLongerReadable);
            }
            return resultTex;
        }

        /// <summary>
        /// Counts fully transparent columns from the left and right edges and rows from both ends
        /// of y, then copies the remaining rectangle into a new texture; a pixel is transparent
        /// when its alpha times 255 truncates to 0. With symmetric, the same count is cut from both
        /// sides, taken from whichever side meets a visible pixel first.
        /// </summary>
        public static Texture2D TrimTexture2D(Texture2D srcTex, bool symmetric=true, bool mipmap=false, bool apply=false, bool makeNoLongerReadable=false) {
            int srcW = srcTex.width;
            int srcH = srcTex.height;
            int min_x = 0;
            int min_x_transparent_x = -1;
            int max_x_transparent_x = -1;
            // Each column index is tested from both edges at once, at min_x and at srcW - min_x -
            // 1, and the bound keeps the scan to fewer than half the columns.
            while ((min_x + 1)*2 < srcW) {
                int y = 0;
                for (; y < srcH; y++) {
                    if (min_x_transparent_x == -1) {
                        int alpha = (int)(srcTex.GetPixel(min_x, y).a * 255);
                        if (alpha != 0) {
                            min_x_transparent_x = min_x;
                            // In symmetric mode one visible pixel settles the column; otherwise
                            // the scan continues down the column to test the right side.
                            if (symmetric || max_x_transparent_x != -1)
                                break;
                        }
                    }

                    if (max_x_transparent_x == -1) {
                        int alpha = (int)(srcTex.GetPixel(srcW - min_x - 1, y).a * 255);
                        if (alpha != 0) {
                            // The right-side count is stored as min_x, the distance from the right
                            // edge, not as an x coordinate.
                            max_x_transparent_x = min_x;
                            break;
                        }
                    }
                }
                // y stops short of srcH only when a break above ended the row scan.
                if (y != srcH) {
                    if (symmetric) {
                        // E.g. width 10 with columns 0 and 1 clear on the left and 7 to 9 clear on
                        // the right trims 2 from each side here, while non-symmetric mode trims 2
                        // and 3, leaving width 5.
                        min_x_transparent_x = max_x_transparent_x = Mathf.Max(min_x_transparent_x, max_x_transparent_x);
                        break;
                    } else if (min_x_transparent_x != -1 && max_x_transparent_x != -1) {
                        break;
                    }
                }
                min_x++;
            }
            
            int min_y = 0;
            int min_y_transparent_y = -1;
            int max_y_transparent_y = -1;
            // Rows use the same scheme, reading rows min_y and srcH - min_y - 1, bounded by min_y
            // * 2 < srcH.
            while (min_y*2 < srcH) {
                int x = 0;
                for (; x < srcW; x++) {
                    if (min_y_transparent_y == -1) {
                        int alpha = (int)(srcTex.GetPixel(x, min_y).a * 255);
                        if (alpha != 0) {
                            min_y_transparent_y = min_y;
                            if (symmetric || max_y_transparent_y != -1)
                                break;
                        }
                    }
                    if (max_y_transparent_y == -1) {
                        int alpha = (int)(srcTex.GetPixel(x, srcH - min_y - 1).a * 255);
                        if (alpha != 0) {
                            max_y_transparent_y = min_y;
                            break;
                        }
                    }
                }
                if (x != srcW) {
                    if (symmetric) {
                        min_y_transparent_y = max_y_transparent_y = Mathf.Max(min_y_transparent_y, max_y_transparent_y);
                        break;
                    } else if (min_y_transparent_y != -1 && max_y_transparent_y != -1) {
                        break;
                    }
                }
                min_y++;
            }

            // 裁剪图片
            min_x_transparent_x = Mathf.Max(min_x_transparent_x, 0);
            // A side that never met a visible pixel, as in a fully transparent texture, is still
            // -1 and is clamped to 0, so nothing is cut there.
            max_x_transparent_x = Mathf.Max(max_x_transparent_x, 0);
            min_y_transparent_y = Mathf.Max(min_y_transparent_y, 0);
            max_y_transparent_y = Mathf.Max(max_y_transparent_y, 0);
            // The kept block starts at the left count and the low-y count, and its size is what
            // remains after both counts on each axis are removed.
            int dstW = srcW - min_x_transparent_x - max_x_transparent_x;
            int dstH = srcH - min_y_transparent_y - max_y_transparent_y;
            Color[] pixels = srcTex.GetPixels(min_x_transparent_x, min_y_transparent_y, dstW, dstH);

            // As in ScaleTexture2D, the result is always a new RGBA32 texture, uploaded only when
            // apply is true.
            Texture2D resultTex = new Texture2D(dstW, dstH, TextureFormat.RGBA32, mipmap);
            resultTex.SetPixels(pixels);
            if (apply) {
                resultTex.Apply(mipmap, makeNoLongerReadable);
            }
            return resultTex;
        }
    }
}
