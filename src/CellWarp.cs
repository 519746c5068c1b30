/*
 * Builds per-cell distortion maps and packs them as small blocks in a 128-pixel atlas texture,
 * with UVs that point each cell vertex into its block. SetBounds and PreparePoints normalise a
 * cell's outline, calculateWarp turns it into a smoothed displacement per angular sector stored on
 * the cell, buildMap rasterises those into the current block, and EndCellAndOutputUVs writes the
 * UVs and moves to the next block; buildFromMix fills a block from a direction instead.
 * BeginRender resets block rows once per frame and EndRender uploads the texture. Instances asking
 * for the shared atlas all write into one static atlas.
 */
using UnityEngine;
using Unity.IL2CPP.CompilerServices;

using RectExtensions;

/// <summary>
/// IL2CPP null and bounds checks are off for this class, so indexes into the pixel and point arrays
/// must be kept in range by the callers.
/// </summary>
[Il2CppSetOption (Option.NullChecks, false)]
[Il2CppSetOption (Option.ArrayBoundsChecks, false)]
public class CellWarp
{
    //--------------------------------------------------

    private static WarpAtlas atlasShared = null;

    //--------------------------------------------------

    private WarpAtlas atlas;
    /// <summary>
    /// Block row picked by the last buildMap; EndCellAndOutputUVs and buildFromMix write and
    /// advance this same row.
    /// </summary>
    private WarpAtlas.Row row;

    //--------------------------------------------------

    private Rect bounds;
    private Vector2 center;
    private Vector2 invSize;
    /// <summary>
    /// Size of one texel in UV units, set by BeginRender.
    /// </summary>
    private float texelToUV;

    public int numSlices        = 12;
    public float amount         = 1.0f;
    /// <summary>
    /// Share of the previous sector value kept each update: 0 takes the new value only, 1 never
    /// changes, 0.5 moves halfway.
    /// </summary>
    public float smoothing      = 0.50f;
    public float scaleFinal     = 1.2f;
    /// <summary>
    /// Bounds with width or height at or above this use the 16-pixel row, smaller ones the 8-pixel
    /// row.
    /// </summary>
    public float thresholdLarge = 0.5f;

    //--------------------------------------------------

    public Rect Bounds      { get { return bounds; } }
    public Vector2 Center   { get { return center; } }
    public bool IsUsingSharedAtlas  { get { return this.atlas == CellWarp.atlasShared; } }

    //--------------------------------------------------

    public Vector4 computeShaderMetrics()
    {
        // For a 128 atlas, x is one texel in UV (0.0078125) less a small epsilon, y just under
        // half a texel and z the size.
        float atlasSize = this.atlas.texture.width;
        float res = 1.0f / atlasSize;
        float epsilon = 1.523e-05f;
        float offset = 0.499f * res;
        return new Vector4(res - epsilon, offset, atlasSize, 0);
    }

    public void SetBounds(float xmin, float ymin, float xmax, float ymax)
    {
        bounds = Rect.MinMaxRect(xmin, ymin, xmax, ymax);
        center.x = (xmin + xmax) * 0.5f;
        center.y = (ymin + ymax) * 0.5f;
        invSize.x = 1.0f / (xmax - xmin);
        invSize.y = 1.0f / (ymax - ymin);
    }

    /// <summary>
    /// Requesting the shared atlas adopts the static one; switching away drops that reference so a
    /// private atlas is created. Rows reset only on the first call in a frame, so every cell
    /// rendered in that frame gets its own block.
    /// </summary>
    public Texture2D BeginRender(bool useSharedAtlas = true)
    {
        if (useSharedAtlas)
            this.atlas = CellWarp.atlasShared;
        else if (this.atlas == CellWarp.atlasShared)
            this.atlas = null;
        if (this.atlas == null)
        {
            this.atlas = new WarpAtlas();
            if (useSharedAtlas)
                CellWarp.atlasShared = this.atlas;
        }
        this.atlas.BeginRender();
        this.texelToUV = 1.0f / this.atlas.texture.width;
        return this.atlas.texture;
    }

    public void PreparePoints(Vector2[] points, int count)
    {
        // Maps points in place into -1..1 across the bounds set by SetBounds: with bounds 0..2, x
        // = 2 becomes (2 - 1) * 1 = 1.
        float xScale = 2.0f * this.invSize.x;   // assumes square aspect ratio
        float yScale = 2.0f * this.invSize.y;   // assumes square aspect ratio
        float xOfs = this.center.x;
        float yOfs = this.center.y;
        Vector2 v = Vector2.zero;
        for (int i = 0; i < count; ++i)
        {
            v = points[i];
            points[i].x = (v.x - xOfs) * xScale;
            points[i].y = (v.y - yOfs) * yScale;
        }
    }

    /// <summary>
    /// Splits the plane around the cell centre into numSlices wedges; resizing cell.warps calls
    /// majorChange. Each wedge averages points on the positive side of the previous boundary normal
    /// pcNow and not on the positive side of the next one nc, weighted by squared length so outer
    /// points count most; the boundary carries over so neighbours share it.
    /// </summary>
    public void calculateWarp(Foam.Cell cell, Vector2[] points, int numPoints)
    {
        if (cell.warps == null || cell.warps.Length != this.numSlices)
        {
            System.Array.Resize<CellWarp.Sector>(ref cell.warps, this.numSlices);
            cell.majorChange();
        }

        float interval = 2.0f * Mathf.PI / this.numSlices;
        float halfInterval = 0.5f * interval;
        Vector2 nc;
        Vector2 pcNow = new Vector2(Mathf.Sin(halfInterval), Mathf.Cos(halfInterval));
        float st_2 = Mathf.Sin(halfInterval);
        float one_over_2sint = (1.0f - Mathf.Sqrt(1.0f - st_2 * st_2)) / (2 * st_2);
        float unit_over_2sint = 1.0f - one_over_2sint;
        float t = 0.0f;

        for (int j = 0; j < this.numSlices; ++j)
        {
            float ct = Mathf.Cos(t);
            float st = Mathf.Sin(t);

            nc.x = -st_2 * ct - unit_over_2sint * st;
            nc.y = unit_over_2sint * ct - st_2 * st;

            float sumX = 0;
            float sumY = 0;
            float sumC = 0;

            for (int v = 0; v < numPoints; ++v)
            {
                Vector2 p = points[v];

                float dot = pcNow.x * p.x + pcNow.y * p.y;
                if (dot <= 0.0f)
                    continue;
                dot = nc.x * p.x + nc.y * p.y;
                if (dot > 0.0f)
                    continue;
                float weight = p.x * p.x + p.y * p.y;
                sumC += weight;
                sumX += p.x * weight;
                sumY += p.y * weight;
            }
            if (sumC > 0)
            {
                float oneOverSum = 1.0f / sumC;
                sumX *= oneOverSum;
                sumY *= oneOverSum;
            }
            else
            {
                // An empty wedge falls back to its unit direction, so its displacement is zero.
                sumX = ct;
                sumY = st;
            }

            // Displacement is half the gap between the weighted mean and the unit direction, times
            // amount, and the anchor is that plus a radius-0.5 point: at t = 0 with amount 1 and a
            // mean of (1.2, 0), dx = 0.1 and px = 0.6.
            float dx = (sumX - ct) * this.amount * 0.5f;
            float dy = (sumY - st) * this.amount * 0.5f;

            ct *= 0.5f;
            st *= 0.5f;

            // A px of float.MaxValue marks a sector with no history, whose values are taken as
            // they are; others are blended toward the previous values by smoothing.
            if (cell.warps[j].px == float.MaxValue)    // first time!
            {
                cell.warps[j].px = ct + dx;
                cell.warps[j].py = st + dy;
                cell.warps[j].wx = dx;
                cell.warps[j].wy = dy;
            }
            else
            {
                cell.warps[j].px = Mathf.LerpUnclamped(ct + dx, cell.warps[j].px, this.smoothing);
                cell.warps[j].py = Mathf.LerpUnclamped(st + dy, cell.warps[j].py, this.smoothing);
                cell.warps[j].wx = Mathf.LerpUnclamped(dx, cell.warps[j].wx, this.smoothing);
                cell.warps[j].wy = Mathf.LerpUnclamped(dy, cell.warps[j].wy, this.smoothing);
            }
            pcNow = nc;
            t += interval;
        }
    }

    /// <summary>
    /// Each texel gets the inverse-square-distance weighted mean of all sector displacements, with
    /// positions stepping from -0.5 to 0.5 in blockSize steps. Red and green are (position -
    /// displacement) * 255 * scaleFinal + 128, truncated and clamped: position 0.5, displacement
    /// 0.1 and scaleFinal 1.2 give 122 + 128 = 250.
    /// </summary>
    public void buildMap(Foam.Cell cell)
    {
        if (this.atlas == null)
            this.BeginRender();

        bool isLarge = this.bounds.width >= this.thresholdLarge || this.bounds.height >= this.thresholdLarge;
        this.row = isLarge ? this.atlas.rowLarge : this.atlas.rowSmall;

        float pbSpan = 1.0f / (row.blockSize - 1);
        float finalScale = 255.0f * this.scaleFinal;
       
        CellWarp.Sector[] warps = cell.warps;
        // Buffer for the row's whole strip, atlas width wide and blockSize high, so ypix steps by
        // the atlas width and xpix starts at the block's column.
        Color32[] blockPixels = this.row.pixels;
        int atlasSize   = this.atlas.texture.width;
        int xStart      = this.row.x;
        int xEnd        = this.row.x + this.row.blockSize;
        int stop        = this.row.blockSize * atlasSize;
        
        float py = -0.5f;

        for (int ypix = 0; ypix < stop; ypix += atlasSize)
        {
            float px = -0.5f;

            for (int xpix = xStart; xpix < xEnd; ++xpix)
            {
                float Dx = 0.0f;
                float Dy = 0.0f;
                float totalw = 0.0f;

                for (int si = warps.Length,s=0; s < si; ++s)
                {
                    CellWarp.Sector warp = warps[s];
                    float xi = warp.px - px;
                    float yi = warp.py - py;
                    float dist2 = xi * xi + yi * yi;
                    float weight = 1.0f / dist2;
                    totalw += weight;
                    Dx += weight * warp.wx;
                    Dy += weight * warp.wy;
                }

                float t = 1.0f / totalw;
                Dx *= t;
                Dy *= t;

                int red = (int)((px - Dx) * finalScale) + 128;
                blockPixels[xpix + ypix].r = (byte)(red > 255 ? 255 : red < 0 ? 0 : red);

                int green = (int)((py - Dy) * finalScale) + 128;
                blockPixels[xpix + ypix].g = (byte)(green > 255 ? 255 : green < 0 ? 0 : green);

                px += pbSpan;
            }
            py += pbSpan;
        }
    }

    /// <summary>
    /// uvBounds gets each vertex's 0..1 position inside the bounds; uvWarp maps that range onto the
    /// block's texel centres, so a 16-pixel block at column 32 of a 128 atlas spans 32.5/128 to
    /// 47.5/128. Must follow buildMap for the same cell; moves the row to the next block.
    /// </summary>
    public void EndCellAndOutputUVs(Vector3[] vertices, Vector2[] uvWarp, Vector2[] uvBounds, int start, int end, float aspect)
    {
        float bx = this.bounds.x;
        float by = this.bounds.y;
        float ix = this.invSize.x;
        float iy = this.invSize.y;
        float ux = (this.row.x + 0.5f) * this.texelToUV;
        float uy = (this.row.y + 0.5f) * this.texelToUV;
        float sp = (this.row.blockSize - 1) * this.texelToUV;

        if (aspect == 1.0f)
        {
            for (int i = start; i < end; ++i)
            {
                float x = (vertices[i].x - bx) * ix;
                float y = (vertices[i].y - by) * iy;
                uvBounds[i].x = x;
                uvBounds[i].y = y;
                uvWarp[i].x = ux + x * sp;
                uvWarp[i].y = uy + y * sp;
            }
        }
        else
        {
            // uvBounds is stretched about 0.5 along the longer side: aspect 2 turns x from 0..1
            // into -0.5..1.5, and aspect 0.5 does the same to y.
            bool isAto1 = aspect > 1.0f;
            float aX = isAto1 ? aspect : 1.0f;
            float aY = isAto1 ? 1.0f : 1.0f / aspect;

            for (int i = start; i < end; ++i)
            {
                float x = (vertices[i].x - bx) * ix;
                float y = (vertices[i].y - by) * iy;
                uvBounds[i].x = (x - 0.5f) * aX + 0.5f;
                uvBounds[i].y = (y - 0.5f) * aY + 0.5f;
                uvWarp[i].x = ux + x * sp;
                uvWarp[i].y = uy + y * sp;
            }
        }
        this.row.NextBlock(this.atlas.texture);
    }

    //--------------------------------------------------

    public void buildFromMix(Vector2 origin, Vector2 direction, Vector3[] vertices, Vector2[] uvWarp, int start, int end)
    {
        float invMag = 1.0f / direction.magnitude;
        Vector2 normalized = direction * invMag;
        float minAccel = float.MaxValue;
        float maxAccel = float.MinValue;
        float minDecel = float.MaxValue;
        float maxDecel = float.MinValue;
        float ox = vertices[start].x;
        float oy = vertices[start].y;

        for (int i = start; i < end; ++i)
        {
            float rotX = vertices[i].x - ox;
            float rotY = vertices[i].y - oy;
            float accel = rotX * normalized.x + rotY * normalized.y;
            float decel = rotY * normalized.x - rotX * normalized.y;
            if (accel < minAccel) minAccel = accel;
            if (accel > maxAccel) maxAccel = accel;
            if (decel < minDecel) minDecel = decel;
            if (decel > maxDecel) maxDecel = decel;
        }

        float invMag1 = 1.0f / (maxAccel - minAccel);
        float invMag2 = 1.0f / (maxDecel - minDecel);

        float rotO_x = origin.x - ox;
        float rotO_y = origin.y - oy;

        float originAccel = (rotO_x * normalized.x + rotO_y * normalized.y - minAccel) * invMag1;
        float originDecel = (rotO_y * normalized.x - rotO_x * normalized.y - minDecel) * invMag2;

        Color32[] blockPixels = this.row.pixels;
        Rect warpBounds = this.bounds.Scale(origin, invMag, invMag);
        float t = 1.0f / (this.row.blockSize - 1);
        float rateXA = warpBounds.width * normalized.x * t * invMag1;
        float rateYA = warpBounds.width * -normalized.y * t * invMag2;
        float rateXB = warpBounds.height * normalized.y * t * invMag1;
        float rateYB = warpBounds.height * normalized.x * t * invMag2;

        float rotA_x = warpBounds.xMin - ox;
        float rotA_y = warpBounds.yMin - oy;

        float startA = (rotA_x * normalized.x + rotA_y * normalized.y - minAccel) * invMag1;
        float startB = (rotA_y * normalized.x - rotA_x * normalized.y - minDecel) * invMag2;

        int atlasSize   = this.atlas.texture.width;
        int xStart      = this.row.x;
        int xEnd        = this.row.x + this.row.blockSize;
        int stop        = this.row.blockSize * atlasSize;

        //--------------------------------------------------

        float px = startA;
        float py = startB;

        for (int ypix = 0; ypix < stop; ypix += atlasSize)
        {
            float rowPxX = px;
            float rowPxY = py;

            for (int xpix = xStart; xpix < xEnd; ++xpix)
            {
                blockPixels[xpix + ypix].r = (byte)Mathf.Clamp((int)(CenterWarp.Get(originAccel, rowPxX) * 255.0f), 0, 255);
                blockPixels[xpix + ypix].g = (byte)Mathf.Clamp((int)(CenterWarp.Get(originDecel, rowPxY) * 255.0f), 0, 255);

                rowPxX += rateXA;
                rowPxY += rateYA;
            }

            px += rateXB;
            py += rateYB;
        }

        //--------------------------------------------------

        float bx        = this.bounds.x;
        float by        = this.bounds.y;
        float ix        = this.invSize.x;
        float iy        = this.invSize.y;
        float ux        = (this.row.x + 0.5f) * this.texelToUV;
        float uy        = (this.row.y + 0.5f) * this.texelToUV;
        float sp        = (this.row.blockSize - 1) * this.texelToUV;

        for (int pt = start; pt < end; ++pt)
        {
            float x      = (vertices[pt].x - bx) * ix;
            float y      = (vertices[pt].y - by) * iy;
            uvWarp[pt].x = ux + x * sp;
            uvWarp[pt].y = uy + y * sp;
        }

        //--------------------------------------------------

        this.row.NextBlock(this.atlas.texture);
    }

    //--------------------------------------------------

    public void EndRender()
    {
        this.atlas.EndRender();
    }

    /// <summary>
    /// Uploads the shared atlas, if one exists, without needing an instance.
    /// </summary>
    public static void EndRenderShared()
    {
        if(CellWarp.atlasShared != null)
            CellWarp.atlasShared.EndRender();
    }

    //--------------------------------------------------

    private class WarpAtlas
    {
        public Texture2D texture;
        public Row rowLarge;
        public Row rowSmall;

        private int framePrev = int.MinValue;
        
        /// <summary>
        /// Point filtering and clamping keep samples from blending across neighbouring blocks; the
        /// 8-pixel small row fills from the top down.
        /// </summary>
        public WarpAtlas()
        {
            int resolution = 128;
            int blockSize  = 16;
            this.texture   = new Texture2D(resolution, resolution, TextureFormat.RGB24, false);
            this.texture.anisoLevel = 0;
            this.texture.filterMode = FilterMode.Point;
            this.texture.wrapMode = TextureWrapMode.Clamp;
            this.rowSmall  = new Row(resolution, blockSize / 2, true);
            this.rowLarge  = new Row(resolution, blockSize, false);     // begins at bottom and goes up to avoid need for re-tiling just to make room for small shapes landing atop
        }

        public void BeginRender()
        {
            int framesSinceStart = Time.frameCount;
            if (framesSinceStart != this.framePrev)
            {
                rowSmall.Reset();
                rowLarge.Reset();
                this.framePrev = framesSinceStart;
            }
        }

        public void EndRender()
        {
            // Writes any partly filled strips before Apply uploads the texture.
            rowSmall.Flush(this.texture);
            rowLarge.Flush(this.texture);
            this.texture.Apply();
        }

        public class Row
        {
            //----------

            public int blockSize;
            public Color32[] pixels;
            public int x;
            public int y;
            public int yStart;
            public int yIncrement;

            //----------

            public Row(int atlasSize, int blockSize, bool reverse)
            {
                this.blockSize = blockSize;
                // A reversed row starts at the top strip and moves down: 128 - 8 = 120 for the
                // small row.
                this.yStart = reverse ? atlasSize - blockSize : 0;
                this.yIncrement = reverse ? -blockSize : blockSize;
                this.Reset();
                System.Array.Resize<Color32>(ref this.pixels, atlasSize * blockSize);
            }

            public void Reset()
            {
                x = 0;
                y = yStart;
            }

            public void NextBlock(Texture2D atlas)
            {
                x += blockSize;
                // Once no full block fits to the right the strip is written out and the next
                // begun: with 16-pixel blocks, the eighth block brings x to 128, past 112.
                if (x > atlas.width - blockSize)
                {
                    Flush(atlas);
                    this.x = 0;
                    this.y += yIncrement;
                }
            }

            public void Flush(Texture2D atlas)
            {
                // x of 0 means nothing has been drawn since the last write, so the strip is
                // skipped.
                if (this.x > 0)
                    atlas.SetPixels32(0, this.y, atlas.width, this.blockSize, this.pixels);
            }
        }
    }

    //----------------------------------------------------------

    public struct Sector
    {
        public float px;
        public float py;
        public float wx;
        public float wy;
    }
}
